/*
 * Test harness that opens the gacha screen with four identical sample gold-card stacks and tears
 * it down again. StartGacha asks the UI manager for the screen. In the callback it hides the
 * global menu and navbar by setting their CanvasGroup alpha to 0. It then passes the cards, a
 * chest definition built from the last selected chest view, and ResetGacha as the finish callback.
 * ResetGacha restores the menus, destroys the screen and switches the world view back to the hero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zeus.UI;

public class GachaTest : MonoBehaviour
{
    [SerializeField] private UIManager uiManager;

    private string chestView = "Wood";

    private void Start()
    {
        var navbar = FindObjectOfType<NavbarController>();
        navbar.Setup();
    }

    private void MenusSetVisible(bool value)
    {
        var globalMenu = FindObjectOfType<GlobalMenuController>().gameObject.GetComponentInChildren<CanvasGroup>();
        // Only alpha changes here; the menus stay active objects.
        globalMenu.alpha = value ? 1 : 0;

        var navBar = FindObjectOfType<NavbarController>().gameObject.GetComponent<CanvasGroup>();
        navBar.alpha = value ? 1 : 0;
    }

    private void Hide()
    {
        var view = FindObjectOfType<WorldViewController>();
        // The world view may be absent in this scene, so the call is skipped rather than throwing.
        if(view != null)
        {
            view.SetHeroVisibility(true);
            view.SetGacha(false);
        }
    }

    public void OnChestViewSelected(string view)
    {
        chestView = view;
    }
    
    public void ResetGacha()
    {
        MenusSetVisible(true);
        uiManager.DestroyScreen("GachaScreenUI");
        Hide();
    }

    public void StartGacha() 
    {
        uiManager.ShowNewScreen("GachaScreenUI", sceenBase =>
        {

            // The screen-base argument is not used; the screen is located by type and activated
            // before cards are handed over.
            var screen = FindObjectOfType<GachaScreenUI>();
            screen.gameObject.SetActive(true);
            var cards = new List<ChestViewerUI.CardCollection>();
            for (int i = 0; i < 4; i++)
            {
                cards.Add(new ChestViewerUI.CardCollection
                {
                    Quantity = 10,
                    Card = new FrontendCardReference
                    {
                        CardType = "commodity",
                        FID = "commodityGold",
                        ImagePath = "CoinPack1",
                        FriendlyName = "Gold",
                        RaritySortVal = 0,
                        Rarity = "Common",
                        Qty = 3556,
                        TypeSortVal = 3,
                        isUnlocked = true
                    }
                });
            }
            MenusSetVisible(false);
            var testChestCardDef = new ChestCardDefinition()
            {
                view = chestView,
                season = chestView.Equals("Season") ? 7 : 0
            };
            screen.BringInGacha(cards, testChestCardDef, ResetGacha);
        });
    }
}
