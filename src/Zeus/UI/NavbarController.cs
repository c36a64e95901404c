/*
 * Runs the bottom navigation bar: Setup indexes the child buttons by name and subscribes to
 * tutorial flags, backend data updates and quest claims. Tutorial flags and meta constants decide
 * which buttons can be clicked and which icons are greyed out. Badge refresh reads profile cards,
 * quests, inbox and shop state. Navigation requests are dropped while the canvas group is not
 * blocking raycasts, and opening the deck screen waits until the server request queue is empty.
 * OnDestroy removes the subscriptions that Setup added.
 */
using UnityEngine;
using UnityEngine.UI;
using Tutorial;
using System.Collections;
using TMPro;
using System.Collections.Generic;
using Fabric;
using UI.Screens;
using System.Linq;

namespace Zeus.UI
{
	public class NavbarController : MonoBehaviour
	{
		/// <summary>
		/// Navigate checks for this screen name and sends it through the wait-for-queue coroutine.
		/// </summary>
		private static readonly string deckScreenName = "DeckSelectionUI";
		private static readonly string shopButtonName = "Shop";
		private static readonly string deckButtonName = "Deck";
		private static readonly string compButtonName = "Event";
		private static readonly string socialButtonName = "Social";

		/// <summary>
		/// Keys are the GameObject names of the direct children that have a Button. Dictionary.Add
		/// throws if two children share a name.
		/// </summary>
		private Dictionary<string, Button> buttons = new Dictionary<string, Button>();

		[SerializeField] private GameObject eventsNotificationBadge;
		public UIManager uiManager;
		private Button currentButton;
		private CanvasGroup canvasGroup;
		public GameObject DeckNewIcon = null;
		public GameObject DeckUpgradeIcon = null;
		public GameObject SocialNotificationIcon = null;
		public GameObject ShopNotificationIcon = null;
		public Transform CardStreamDestination = null;
		public GameObject[] NotificationBadges;
		public Material DiasabledMaterial;
		[SerializeField] private string DeckBtnPulseSFX = "BM_card_DeckPop";

		/// <summary>
		/// True while the canvas group ignores raycasts. canvasGroup is only assigned in Setup, so
		/// this needs Setup to have run first.
		/// </summary>
		public bool navigating
		{
			get
			{
				return !canvasGroup.blocksRaycasts;
			}
			set
			{
				canvasGroup.blocksRaycasts = !value;
			}
		}

		public void Setup()
		{
			for(int i = 0; i < transform.childCount; i++)
			{
				Button button = transform.GetChild(i).GetComponent<Button>();
				if(button != null)
				{
					buttons.Add(button.name, button);

					// If several children carry the tag, the last one found becomes the current
					// button.
					if(button.CompareTag("DefaultButton"))
					{
						currentButton = button;
					}
				}
			}

			if(TutorialController.Instance != null)
			{
				TutorialController.Instance.OnFlagsChangeSignal += this.OnTutorialFlagsChange;

				// Applies the current flags right away so the buttons are correct before any
				// change signal arrives.
				OnTutorialFlagsChange(TutorialController.Instance.GetFlags());
			}
			canvasGroup = GetComponent<CanvasGroup>();

			// these notifications get updated on "UpdatePlayerData" which is a issues when the user has no backend connection
			UpdateBackendControlledData();
			// Registers the same refresh for every later UpdateBackendData event.
			uiManager.state.AddHandler(UIState.EventKeys.UpdateBackendData, UpdateBackendControlledData);

			foreach(GameObject item in NotificationBadges)
			{
				item.SetActive(false);
			}

			MonoSingletonAuto<QuestManager>.Instance.onQuestClaimed += updateQuestBadge;
		}

		private void OnDestroy()
		{
			MonoSingletonAuto<QuestManager>.Instance.onQuestClaimed -= updateQuestBadge;

			if(TutorialController.Instance != null)
			{
				TutorialController.Instance.OnFlagsChangeSignal -= this.OnTutorialFlagsChange;
			}
		}

		public void DisableBadges()
		{
			DeckUpgradeIcon.SetActive(false);
			SocialNotificationIcon.SetActive(false);
			ShopNotificationIcon.SetActive(false);

			if(eventsNotificationBadge != null)
			{
				eventsNotificationBadge.SetActive(false);
			}
		}

		/// <summary>
		/// Example: if only TutorialCriticalCore is set, blockNavbar is false and
		/// blockExceptProfile is true. Children 1 and 2 stay clickable, all the others are
		/// disabled, and the shop, event and social icons get the disabled material.
		/// </summary>
		private void OnTutorialFlagsChange(TutorialController.StateFlags flags)
		{
			bool blockNavbar = false;
			bool blockExceptProfile = false;

			if ((flags & TutorialController.StateFlags.TutorialCritical) > 0)
			{
				blockNavbar = true;
				blockExceptProfile = true;
			}
			else if((flags & TutorialController.StateFlags.TutorialCriticalCore) > 0)
			{
				blockExceptProfile = true;
			}

			for (int i = 0; i < transform.childCount; i++)
			{
				// Children at index 1 and 2 are disabled only by TutorialCritical. Every child
				// must have a Button component.
				if (i == 1 || i == 2)
				{
					transform.GetChild(i).GetComponent<Button>().interactable = !blockNavbar;
				}
				else
				{
					transform.GetChild(i).GetComponent<Button>().interactable = !blockExceptProfile;
				}
			}

			if(buttons.ContainsKey(compButtonName))
			{
				Image icon = Helper.FindInChildren<Image>(buttons[compButtonName], "Image");
				// The event icon is greyed out if the tutorial blocks it or the comp screen is
				// switched off.
				icon.material = (blockExceptProfile || !MetaConstsManager.metaConsts.compScreenEnabled) ? DiasabledMaterial : null;
			}

			if(buttons.ContainsKey(shopButtonName))
			{
				Image icon = Helper.FindInChildren<Image>(buttons[shopButtonName], "Image");
				icon.material = blockExceptProfile ? DiasabledMaterial : null;
			}

			// We need to make sure compEnabled and socialEnabled metaConsts trump the tutorial blocking for
			//  button click.
			buttons[compButtonName].interactable  = MetaConstsManager.metaConsts.compScreenEnabled && !blockExceptProfile;
			// Unlike the icon lines, these two lines index the dictionary directly, so a missing
			// Event or Social key throws here.
			buttons[socialButtonName].interactable = MetaConstsManager.metaConsts.socialEnabled && !blockExceptProfile;

			if (buttons.ContainsKey(socialButtonName))
			{
				Image icon = Helper.FindInChildren<Image>(buttons[socialButtonName], "Image");
				icon.material = (blockExceptProfile || !MetaConstsManager.metaConsts.socialEnabled) ? DiasabledMaterial : null;
			}
		}

		/// <summary>
		/// The new-card check covers only creep, tower and hero cards.
		/// </summary>
		public void UpdateBackendControlledData()
		{
			bool hasNewCard = MonoSingletonAuto<ProfileManager>.Instance.
				NewCards.Any(c => c.Type() == "creep" || c.Type() == "tower" || c.Type() == "hero");

			DeckNewIcon.SetActive(hasNewCard);

			// SetDeckBadge only ever turns this icon on, so it is reset here first.
			DeckUpgradeIcon.SetActive(false);
			SetUpgradeBadge();
		}

		private void SetUpgradeBadge()
		{
			SetDeckBadge();
			SetSocialBadge();
			SetShopBadge();

			// updateQuestBadge ignores its argument, which lets it also serve as the
			// onQuestClaimed handler.
			updateQuestBadge(null);
		}

		private void updateQuestBadge(Quest quest)
		{
			if (eventsNotificationBadge != null)
			{
				int count = MonoSingletonAuto<QuestManager>.Instance.getNumOfCompletedQuests();
				eventsNotificationBadge.SetActive(count > 0);
				// The count goes through the localisation manager's integer formatting instead of
				// ToString.
				eventsNotificationBadge.GetComponentInChildren<TextMeshProUGUI>().text = LocalisationManager.Instance.FormatIntToString(count);
			}
		}

		private void SetDeckBadge()
		{
			// don't set badge if player has new cards as this overrides the new cards badge
			bool playerHasNewCards = MonoSingletonAuto<ProfileManager>.Instance.
				NewCards.Any(c => c.Type() == "creep" || c.Type() == "tower" || c.Type() == "hero");

			if (playerHasNewCards)
			{
				// The upgrade icon stays off from the reset in UpdateBackendControlledData.
				return;
			}

			//count the current creep,towers and heroes cards
			MetaCard[] creeps = MonoSingletonAuto<ProfileManager>.Instance.Cards("creep");
			MetaCard[] towers = MonoSingletonAuto<ProfileManager>.Instance.Cards("tower");
			MetaCard[] heroes = MonoSingletonAuto<ProfileManager>.Instance.Cards("hero");

			int nrOfUpgreadableCards = creeps.Count(EvaluateMetacardForUpgrade);
			nrOfUpgreadableCards += towers.Count(EvaluateMetacardForUpgrade);
			nrOfUpgreadableCards += heroes.Count(EvaluateMetacardForUpgrade);

			if (nrOfUpgreadableCards > 0)
			{
				DeckUpgradeIcon.SetActive(true);
				// For example, 42 upgradable cards shows "42" and 120 shows "99+".
				DeckUpgradeIcon.GetComponentInChildren<TextMeshProUGUI>().text = nrOfUpgreadableCards <= 99 ? nrOfUpgreadableCards.ToString() : "99+";
			}
		}

		public Button GetDeckButton()
		{
			return buttons[deckButtonName];
		}

		public void PulseDeckButton()
		{
			Animator animator = GetDeckButton().GetComponent<Animator>();
			if (animator != null)
			{
				animator.SetTrigger("PlayPulseAnimation");
				EventManager.Instance.PostEvent(DeckBtnPulseSFX);
			}
		}

		private void SetSocialBadge()
		{
			var socialScreen = UnityEngine.Object.FindObjectOfType<SocialUI>();
			if (socialScreen)
			{
				// When a SocialUI exists in the scene, its own inbox badge is updated together
				// with the navbar icon.
				SocialUI.SetInboxBadges(new GameObject[] { SocialNotificationIcon, socialScreen.InboxNotificationBadge });
			}
			else
			{
				SocialUI.SetInboxBadges(new GameObject[] { SocialNotificationIcon });
			}
		}

		private void SetShopBadge()
		{
			// Before the tutorial ends the shop icon keeps whatever state it already had.
			bool tutorialOver = TutorialController.Instance.isTutorialFinished();
			if (tutorialOver)
			{
				ShopNotificationIcon.SetActive(BlackMarketManager.Instance.GetPendingFreeItems());
			}
		}

		// takes a metacard and evaluates if enough fragments are available to level it up
		private bool EvaluateMetacardForUpgrade(MetaCard metacard)
		{
			CardDefinition carddef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(metacard.FID);
			int levelUpValue = 0;
			// Fragments come from VS rounded down, so 42.7 counts as 42.
			int fragments = Mathf.FloorToInt(metacard.VS);
			// check if there are levelup cost
			if (carddef.levelUpCost == null)
			{
				return false;
			}

			// Entries have the form "id:amount", and only an entry whose id equals the card's
			// friendlyID is used. With ["abc:30"], friendlyID "abc" and 42 fragments, the card is
			// upgradable. If no entry matches or the parse fails, levelUpValue is 0.
			foreach (string cost in carddef.levelUpCost)
			{
				string[] values = cost.Split(':');
				if (values.Length == 2 && values[0] == carddef.friendlyID)
				{
					int.TryParse(values[1], out levelUpValue);
				}
			}

			return levelUpValue <= fragments;
		}

		public void Navigate(string screen)
		{
			// don't allow to open another screen before we are done with opening the other
			if (navigating)
			{
				return;
			}

			// dont allow to click deck before finishing backend request
			if (screen == deckScreenName)
			{
				StartCoroutine(WaitForEmptyMessageThenNavigate(screen));
			}
			else
			{
				uiManager.OpenFromNavbar(screen);
			}
		}

		private IEnumerator WaitForEmptyMessageThenNavigate(string screen)
		{
			// The UI manager is told to prevent moves first. The loop then checks the server queue
			// once per frame until it is empty, and then opens the screen.
			uiManager.PreventMove();
			while (MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() > 0)
			{
				yield return null;
			}
			uiManager.OpenFromNavbar(screen);
		}

		public void SetNavItem(string name)
		{
			// "Hidden" makes the bar invisible and non-interactive but leaves currentButton
			// unchanged.
			if(name == "Hidden")
			{
				canvasGroup.alpha = 0;
				canvasGroup.interactable = false;
				return;
			}

			canvasGroup.alpha = 1;
			canvasGroup.interactable = true;

			if(currentButton != null)
			{
				// The previously selected button falls back to its pressed sprite, and the new one
				// uses its highlighted sprite. name must be a key in buttons.
				currentButton.image.sprite = currentButton.spriteState.pressedSprite;
			}

			currentButton = buttons[name];
			currentButton.image.sprite = currentButton.spriteState.highlightedSprite;

			if (name == "Deck")
			{
				DeckNewIcon.SetActive(false);
			}
		}

		/// <summary>
		/// Disable all but the one given in index
		/// </summary>
		/// <param name="index">Index.</param>
		public void DisableAllBut(int index)
		{
			// The button at index is left as it is and is not re-enabled, and every child must
			// have a Button.
			for (int i = 0; i < transform.childCount; i++)
			{
				if (i != index)
				{
					transform.GetChild(i).GetComponent<Button>().interactable = false;
				}
			}
		}

		/// <summary>
		/// Enables all the buttons
		/// </summary>
		public void EnableAll()
		{
			// This turns every child on without applying tutorial flags or meta constants, so a
			// later OnTutorialFlagsChange is needed to restore those rules.
			for (int i = 0; i < transform.childCount; i++)
			{
				transform.GetChild(i).GetComponent<Button>().interactable = true;
			}
		}
	}
}
