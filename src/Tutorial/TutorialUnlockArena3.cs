/*
 * Tutorial step coroutine that waits for arena 3's rank and then points the player at the "Comp"
 * navbar button. Once the player reaches CompUI, it plays the remaining dialogues in order,
 * waiting for a tap after each. The first entry of dialogueDesc is the startup-screen line, so the
 * array needs at least one entry.
 */
using System;
using System.Collections;
using UnityEngine;
using TMPro;
using Zeus.UI;

namespace Tutorial
{
	public class TutorialUnlockArena3 : FrontendTutorialStep
	{
		[SerializeField]
		private TutorialDialogueDesc[] dialogueDesc;

		[SerializeField]
		private TutorialPointerDesc pointerDesc1;

		private const int arenaIndex = 3;

		public override IEnumerator Execute(Action earlyComplete)
		{
			ArenaDefinition arena = ArenaController.Instance.GetArenaById(arenaIndex);

			while (arena.rank > ProfileManager.Instance.GetProfile().PlayerRank)
			{
				yield return null;
			}
			yield return base.Execute(earlyComplete);

			TutorialController.Instance.tutorialGameplayUI.transform.SetParent(uiManager.UIRoot, false);

			bool displayDialogue1 = true;

			while (true)
			{

				if (uiManager.currentScreen == "NewStartupUI")
				{
					if (displayDialogue1)
					{
						displayDialogue1 = false;
						TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc[0], false, false);
					}

					var navbarButton = UnityEngine.Object.FindObjectOfType<NavbarController>().transform.Find("Comp");

					// Points once and does not react to popups, unlike the arena 2 step.
					PointAt(navbarButton, pointerDesc1.state, pointerDesc1.offset);
					while (uiManager.currentScreen == "NewStartupUI")
					{
						yield return null;
					}
				}

				if (uiManager.currentScreen != "CompUI")
				{
					TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro();
				}
				else
				{
					pointerInstance.State = TutorialPointer.States.None;
					
					
					// Starts at index 1 because entry 0 was already shown. When the side changes,
					// the current panel plays its outro and the next line waits 1 s. For types
					// Right, Right, Left, entry 1 shows at once, and entry 2 follows an outro and
					// the delay.
					for (int i = 1; i < dialogueDesc.Length; i++)
					{
						if(dialogueDesc[i].dialogueType != dialogueDesc[i-1].dialogueType)
						{
							TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro();
							yield return new WaitForSeconds(1f);
						}
						TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc[i], false, true);
						yield return WaitForTap();
					}
					break;
				}
				yield return null;
			}
		}

		public override string StepName
		{
			get { return "TutorialUnlockArean3"; }
		}
	}
}
