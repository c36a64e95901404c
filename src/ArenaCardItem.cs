/*
 * Displays one card in an arena's card list, where Init must run before ShowInfo. Init looks the
 * card up in the player's collection and sets the card art, its fixed size, a disabled material
 * when the arena is locked, and a rarity glow. ShowInfo then opens a stats popup built from the
 * reference and card type that Init stored in fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArenaCardItem : MonoBehaviour
{
    [SerializeField]
    private Image GlowImage;
    [SerializeField]
    private Image CardImage;
    [SerializeField]
    private Material DisabledMaterial;
    [SerializeField]
    private Sprite cardRarityGlowEpic;
    [SerializeField]
    private Sprite cardRarityGlowMythic;
    [SerializeField]
    private Sprite cardRarityGlowRare;

    private FrontendCardReference cardRef;
    public SpriteAtlasMap cardSprites;

    private UI.DeckCardController.Type cardType;

    public void Init(string card, bool isArenaUnlocked, FrontendCardReference cardRef)
    {
        this.cardRef = cardRef;
        // The card type comes from the reference passed in, before any substitution from the
        // collection below.
        cardType = UI.DeckCardController.ToCardType(cardRef.CardType);
        // Finds the player's collection entry matching this card type and FID; when none is found,
        // the passed reference is displayed unchanged.
        MetaCard unitCollection = MonoSingletonAuto<ProfileManager>.Instance.CardLikeFriendlyID(cardRef.CardType, cardRef.FID);
        // If Unit has been unlocked by the user, we'll show the latest non-fuse version they can climb to
        if (unitCollection != null)
        {
            // Only the parameter is reassigned here: the art and rarity below use the collection
            // version, while the cardRef field set above keeps the reference passed in, which is
            // what ShowInfo opens.
            cardRef = new FrontendCardReference(unitCollection);
        }

        CardImage.sprite = cardSprites.GetSpriteByName(cardRef.ImagePath);
        CardImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 155f);
        CardImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 210f);
        // A null material gives the Image its default rendering; a locked arena shows the card
        // through DisabledMaterial instead.
        CardImage.material = (isArenaUnlocked ? null : DisabledMaterial);
        // The glow appears only for an unlocked arena and a rarity other than "Common". A "Common"
        // card, or any rarity the switch does not list, keeps whatever glow sprite was already
        // assigned.
        GlowImage.gameObject.SetActive(isArenaUnlocked && !cardRef.Rarity.Equals("Common"));
        switch (cardRef.Rarity)
        {
            case "Rare":
                GlowImage.sprite = cardRarityGlowRare;
                break;
            case "Epic":
                GlowImage.sprite = cardRarityGlowEpic;
                break;
            case "Mythic":
                GlowImage.sprite = cardRarityGlowMythic;
                break;
        }
        gameObject.SetActive(true);
    }

    public void ShowInfo()
    {
        // Heroes get the hero stats popup; every other type gets the card stats popup, flagged
        // when the card is a tower.
        var pop = cardType == UI.DeckCardController.Type.Hero
            ? Deck_HeroStatsPopup.CreateBase(cardRef)
            : Deck_CardStatsPopup.CreateBase(cardRef, cardType == UI.DeckCardController.Type.Tower) as AbstractPopupController;

        PopupManager.LaunchPopup(pop, popupEntranceWouldShield: false);
    }


}
