/*
 * Shows a purchase popup for a black market card offer and plays a fan-out animation of the card
 * copies it contains. LaunchPurchasePopup loads the prefab and calls Init, which fills the texts
 * and calls SetCards. SetCards enables up to Cards.Length copies of the card sprite and starts the
 * AnimateRotation coroutine, which spreads them between -CardMaxAngle and +CardMaxAngle. Callers
 * register the purchase handler with SetPrimaryButtonAction, and can read the fanned cards' world
 * rotations and the ceremony origin position once the popup is showing.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Action = System.Action;

[RequireComponent(typeof(CanvasGroup))]
public class BlackMarketCardPurchasePopup : AbstractPopupController
{
    private const string prfabPath = "UIScreensTemp/Popup/BlackMarketCardPurchasePopup";

    #region UI fields
    [SerializeField] private TextMeshProUGUI Name;
    [SerializeField] private TextMeshProUGUI Rarity;
    [SerializeField] private TextMeshProUGUI Quantity;
    [SerializeField] private TextMeshProUGUI Remaining;
    [SerializeField] private TextMeshProUGUI Cost;

    [SerializeField] private ChestAttachPoint ChestContainer;

    /// <summary>
    /// AnimateRotation uses the same index into Cards and AnimatedCards, so AnimatedCards needs an
    /// entry for every card that can be enabled.
    /// </summary>
    [SerializeField] private Image[] Cards;
    [SerializeField] private AnimatedCardRot[] AnimatedCards;
    [SerializeField] private SpriteAtlasMap CardSprites;

    /// <summary>
    /// Half the width of the fan in degrees; card rotations run around Z from -CardMaxAngle to
    /// +CardMaxAngle.
    /// </summary>
    [SerializeField] private float CardMaxAngle;

    [SerializeField] private Transform CardCeremonyOrigin;
    #endregion
    #region runtime variables

    private Action primaryAction;
    #endregion
    /// <summary>
    /// Start rotation passed to every AnimatedCardRot.Launch call; Init sets it to identity.
    /// </summary>
    private Quaternion OriginalCardRotation;
    /// <summary>
    /// Number of cards actually shown, which is the smaller of Cards.Length and the offer quantity;
    /// GetCardRotations reads only this many cards.
    /// </summary>
    private long totalCardsEnabled;

    private bool purchaseButtonPressed;


    public static BlackMarketCardPurchasePopup LaunchPurchasePopup(FrontendCardReference card,
                                                                   BlackMarketOffer data)
    {
        BlackMarketCardPurchasePopup popup = Instantiate(Resources.Load<BlackMarketCardPurchasePopup>(prfabPath));
        popup.Init(card, data);
        popup.CanExitWithNoResponse = true;

        return popup;
    }

    protected void Init(FrontendCardReference card, BlackMarketOffer data)
    {
        Name.text = LocalisationManager.Instance.LookupString(card.FriendlyName);
        Rarity.text = card.GetRarityText();

        Quantity.text = string.Format("x{0}", LocalisationManager.Instance.FormatIntToString(data.Qty));

        int remaining = data.PurchaseLimit - data.PurchasedCount;
        // The singular key is used whenever one or fewer purchases remain; for example, a limit of
        // 3 with 1 purchased gives 2 and the plural key.
        string locKey = remaining > 1 ? "store.blackmarket.purchase.remaining" : "store.blackmarket.purchase.remaining.singular";
        Remaining.text = LocalisationManager.Instance.LookupString(locKey, remaining);
        Cost.text = data.GetCost();
        // SetCards starts the coroutine before the lines below run, but the coroutine waits 0.2
        // seconds first, so it reads OriginalCardRotation only after it has been set to identity
        // here.
        SetCards(CardSprites.GetSpriteByName(card.ImagePath), data.Qty);

        OriginalCardRotation = Quaternion.identity;

        foreach (Image img in Cards)
        {
            img.transform.localRotation = OriginalCardRotation;
        }
    }

    private void SetCards(Sprite sprite, long quantity)
    {
        totalCardsEnabled = System.Math.Min(Cards.Length, quantity);
        // Enable the cards in use and set their sprite
        for (int i = 0; i < totalCardsEnabled; i++)
        {
            Cards[i].sprite = sprite;
            Cards[i].gameObject.SetActive(true);
        }
        // Turn off any additional cards
        for(long i= totalCardsEnabled; i<Cards.Length; i++)
        {
            Cards[i].gameObject.SetActive(false);
        }

        // A single card gets no fan and stays upright, and no coroutine is started.
        if (quantity == 1)
        {
            Cards[0].transform.localRotation = Quaternion.identity;
        }
        else
        {
            // Worked example: CardMaxAngle 15, quantity 3 and five card slots give a step of 30 /
            // 2 = 15, so the rotations are -15, 0 and 15.
            float rotationStep = (CardMaxAngle * 2) / System.Math.Min(Cards.Length, quantity- 1);
            StartCoroutine(AnimateRotation(rotationStep, totalCardsEnabled));
        }
    }

    private IEnumerator AnimateRotation(float stepAngle, long totalCards)
    {
        float rotation = -CardMaxAngle;
        float[] rotations = new float[totalCards];
        for(int i=0; i<totalCards; i++)
        {
            Cards[i].gameObject.SetActive(true);
            rotations[i] = rotation;
            rotation += stepAngle;
        }

        // The animation starts at the middle card: 5 cards give index 2, and 4 cards also give
        // index 2.
        long startingIx = totalCards / 2;
        long loIx = startingIx;
        long hiIx = startingIx;

        float rotationDelay = 0.2f;

        yield return new WaitForSeconds(rotationDelay);

        // Do the first rotation
         AnimatedCards[startingIx].Launch(OriginalCardRotation, Quaternion.Euler(0, 0, rotations[startingIx]));

        // The loop works outward from the middle. Because of the short-circuit `||`, hiIx advances
        // only after loIx has dropped below zero, so the left side is launched first and the right
        // side after it. Everything runs within a single frame.
        while (loIx-- >= 0 || hiIx++ < totalCards)
        {
            if(loIx >= 0)
            {
                AnimatedCards[loIx].Launch(OriginalCardRotation, Quaternion.Euler(0, 0, rotations[loIx]));
            }
            if (hiIx < totalCards)
            {
                AnimatedCards[hiIx].Launch(OriginalCardRotation, Quaternion.Euler(0, 0, rotations[hiIx]));
            }
        }

        yield return null;

    }    

    public void SetPrimaryButtonAction(Action del)
    {
        primaryAction = del;
    }

    public Vector3 GetCardCeremonyOrigin()
    {
       return CardCeremonyOrigin.position;
    }

    /// <summary>
    /// Returns world rotations as they are at call time, so values read mid-animation reflect
    /// wherever each card has reached.
    /// </summary>
    public List<Quaternion> GetCardRotations()
    {
        List<Quaternion> result = new List<Quaternion>();

        for(int i=0; i<totalCardsEnabled; i++)
        {
            result.Add(Cards[i].transform.rotation);
        }

        return result;
    }

    public void OnPrimaryButtonPressed()
    {
        // The latch is never reset, so only the first press counts, even if no action was
        // registered.
        if (purchaseButtonPressed)
        {
            return;
        }

        purchaseButtonPressed = true;

        if(primaryAction != null)
        {
            primaryAction();
        }
    }

}
