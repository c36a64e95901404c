/*
 * Tutorial step coroutine that waits until the player's rank reaches arena 2's rank, then runs the
 * base step. It then guides the player from the startup screen to the social screen with a navbar
 * pointer. Once there, it shows a closing dialogue and ends after a tap.
 */
using System;
using System.Collections;
using UnityEngine;
using TMPro;
using Zeus.UI;

namespace Tutorial
{
	public class TutorialUnlockArena2 : FrontendTutorialStep
	{
		[SerializeField]
		private TutorialDialogueDesc dialogueDesc1;

		[SerializeField]
		private TutorialPointerDesc pointerDesc1;

		[SerializeField]
		private TutorialDialogueDesc dialogueDesc2;

		private const int arenaIndex = 2;

		public override IEnumerator Execute(Action earlyComplete)
		{
			ArenaDefinition arena = ArenaController.Instance.GetArenaById(arenaIndex);

			// Polls each frame and continues once PlayerRank is at least the arena's rank.
			while (arena.rank > ProfileManager.Instance.GetProfile().PlayerRank)
			{
				yield return null;
			}
			yield return base.Execute(earlyComplete);

			// Moves the tutorial UI under the frontend UI root so it shows over these screens.
			TutorialController.Instance.tutorialGameplayUI.transform.SetParent(uiManager.UIRoot, false);

			// The first dialogue is shown only once, even if the player comes back to the startup
			// screen.
			bool displayDialogue1 = true;

			while (true)
			{

				if (uiManager.currentScreen == "NewStartupUI")
				{
					if (displayDialogue1)
					{
						displayDialogue1 = false;
						TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc1, false, false);
					}

					var navbarButton = UnityEngine.Object.FindObjectOfType<NavbarController>().transform.Find("Social");

					var point = false;
					// point tracks whether the pointer is active. It is hidden while any popup is
					// open and shown again once the popup closes.
					while (uiManager.currentScreen == "NewStartupUI")
					{
						if (point)
						{
							if (PopupManager.Instance.CurrentPopup != null)
							{
								point = false;
								pointerInstance.State = TutorialPointer.States.None;
							}
						}
						else
						{
							if (PopupManager.Instance.CurrentPopup == null)
							{
								point = true;
								PointAt(navbarButton, pointerDesc1.state, pointerDesc1.offset);
							}
						}

						yield return null;
					}
				}

				// Leaving for any screen other than SocialUI dismisses the dialogue, and the outer
				// loop keeps waiting. Returning to the startup screen repoints without repeating
				// the dialogue.
				if (uiManager.currentScreen != "SocialUI")
				{
					TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro();
				}
				else
				{
					pointerInstance.State = TutorialPointer.States.None;
					// Shown with tap-to-continue. The step ends after the tap.
					TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc2, false, true);
					yield return WaitForTap();
					break;
				}
				yield return null;
			}
		}

		public override string StepName
		{
			get { return "TutorialUnlockArean2"; }
		}
	}
}
