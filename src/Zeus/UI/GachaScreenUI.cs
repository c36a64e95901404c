/*
 * Runs the chest-opening screen. StartGachaSequence parses reward strings into card collections,
 * fires a card-collected achievement event and hands the cards to the chest viewer. When the
 * viewer completes, it calls DismissGacha unless a custom action is given. Starting the screen
 * turns off the back button, the navbar and movement; dismissing restores movement and the back
 * button and returns to the previous screen.
 */
using System.Collections.Generic;
using System.Linq;
using UI.Screens;
using UnityEngine;
using static UnityEngine.Debug;
using Zeus;
using Object = UnityEngine.Object;

namespace Zeus.UI {
    public class GachaScreenUI : ScreenBase {
        [SerializeField]
        ChestViewerUI chestViewerUI = null;

        string resourcesBasePath = "Resources/";

        UIManager uiManager;

        /// <summary>
        /// StartScreen must run before DismissGacha, because it caches the UIManager that dismissal
        /// uses.
        /// </summary>
        public override void StartScreen() {
            uiManager = FindObjectOfType<UIManager>();
            uiManager.enableBackButton = false;
            EnableNavbarOnStart = false;
            uiManager.PreventMove();
            
            base.StartScreen();
        }

        public void BringInGacha(List<ChestViewerUI.CardCollection> listOfCards, ChestCardDefinition chestDefinition, System.Action onCompleteAction = null){

            //Show chest
            chestViewerUI.gameObject.SetActive(true);
            // Without a supplied action, the viewer falls back to DismissGacha with no
            // screen-loaded callback.
            chestViewerUI.StartOpenChestCoroutine(chestDefinition, listOfCards, onCompleteAction ?? DismissGacha);
        }
        private void DismissGacha() {
            DismissGacha(null);
        }
        public void DismissGacha(UIManager.OnScreenLoaded onScreenLoaded) {
            chestViewerUI.gameObject.SetActive(false);
            GlobalMenuController.Instance.BringIn(0.4f);
            uiManager.RestoreMove();

            uiManager.ShowPreviousScreen(onScreenLoaded);
            uiManager.enableBackButton = true;

        }

        public void StartGachaSequence(ChestCardDefinition chestDefinition, string[] rewardAndQuantityCards, System.Action onCompleteAction = null) {
            Log("Starting GACHA sequence");
            Log("Gacha with: chestview: " + chestDefinition.view + ", reqrdsAndQuantityCards:" + string.Join("\n", rewardAndQuantityCards));
            GlobalMenuController.Instance.Dismiss(0.4f);

            var cardCollections = new List<ChestViewerUI.CardCollection>();
            // FIDs of the profile's new cards, used to flag each revealed card as new.
            var newCardFIDs = new HashSet<string>(ProfileManager.Instance.NewCards.Select(c => c.FID));
            foreach (var rawResult in rewardAndQuantityCards) {
                // Each entry is a card FID, optionally followed by ':' and a count, so "x:3" gives
                // three of card x. An entry with no colon or with several colons keeps the count
                // at 1, and an unparsable count becomes 0.
                var parts = rawResult.Split(':');
                if (parts.Length <= 0)
                    continue;

                var cardFID = parts[0];

                var cardCount = 1;
                if (parts.Length == 2) {
                    int.TryParse(parts[1], out cardCount);
                }

                var pack = new ChestViewerUI.CardCollection {
                    Quantity = cardCount,
                    Card = new FrontendCardReference(CardDefinitionManager.Instance.CardDefinition(cardFID), true)
                };
                pack.Card.isNewCard = newCardFIDs.Contains(pack.Card.FID);

                if (string.IsNullOrEmpty(pack.Card.ImagePath)) //Hack to hotfix smoke test break
                    continue;

                cardCollections.Add(pack);
            }

            //Trigger cardCollected achievement         
            AchievementEvent cardCollectedEvent = new CardCollectedEvent();
            cardCollectedEvent.Init();
            AchievementManager.Instance.TriggerEvent(cardCollectedEvent);

            BringInGacha(cardCollections, chestDefinition, onCompleteAction);
        }
    }
}
