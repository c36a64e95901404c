namespace UI.Screens
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Displays a single gift. Init must run first: it stores the gift and fills in the label and
    /// the image or chest, which the other methods then rely on.
    /// </summary>
    public class SystemGift : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI GiftNameLabel = null;

        [SerializeField]
        private Image IconImg = null;

        [SerializeField]
        private Image GiftImg = null;

        [SerializeField]
        private Button ClaimButton = null;

        [SerializeField]
        private ChestAttachPoint ChestAttachPoint = null;

        [SerializeField]
        private SpriteAtlasMap cardSprites = null;

        /// <summary>
        /// Stays null until Init runs, so GetGift returns null before then.
        /// </summary>
        private Gift gift;

        public Gift GetGift()
        {
            return this.gift;
        }

        public void Init(Gift gift)
        {
            this.gift = gift;

            // The card name is localised first, and the result is passed along with the card count
            // into the gift text lookup.
            string labelText = LocalisationManager.Instance.LookupString("social.system.gift.text", gift.cardCount, LocalisationManager.Instance.LookupString(gift.cardName));
            GiftNameLabel.text = labelText;

            if (gift.isChest)
            {
                // For a chest, the flat image is hidden and a chest built from the card definition
                // is attached instead. GiftImg's sprite is left unchanged.
                GiftImg.gameObject.SetActive(false);
                ChestCardDefinition chestCardDefinition = CardDefinitionManager.Instance.CardDefinition<ChestCardDefinition>(gift.cardFriendlyID);
                this.ChestAttachPoint.AttachChest(chestCardDefinition, false);
            }
            else
            {
                GiftImg.sprite = this.cardSprites.GetSpriteByName(gift.cardSprite);
            }

        }

        public Transform GetGoldAnimationStartPoint()
        {
            // Returns GiftImg's transform even when Init hid that image for a chest gift.
            return this.GiftImg.transform;
        }

        public void DisableInput()
        {
            // Nothing in this class turns the claim button back on.
            this.ClaimButton.interactable = false;
        }
    }
}
