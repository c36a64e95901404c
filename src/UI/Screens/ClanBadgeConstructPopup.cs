/*
 * Init unpacks the given icon into BadgeData. Every change then re-packs the badge with ToLong and
 * redraws the preview from that. The arrow buttons step the background through
 * BackgroundShapeCount shapes and the symbol through the meta consts' icon count, wrapping at both
 * ends. The colour pickers write straight into the badge. Only ConfirmPressed hands the packed
 * value to the callback, so closing the popup any other way leaves the caller's icon unchanged.
 */
using System;
using UnityEngine;

namespace UI.Screens
{
    /// <summary>
    /// The clan badge editor: the player steps through the background shapes and the symbols and picks the colour
    /// of each (ColorPicker); Confirm gives the badge, packed as ClanBadge reads it, to the callback.
    /// </summary>
    public class ClanBadgeConstructPopup : AbstractPopupController
    {
        /// <summary>
        /// The path is loaded from Resources by Create, so the prefab must sit under a Resources
        /// folder at this path.
        /// </summary>
        const string prefabPath = "UIScreensTemp/Popup/Clans/ClanBadgeConstructPopup";

        [SerializeField] private RectTransform PreviewContainer;
        [SerializeField] private ClanBadge ClanBadgePrefab;
        [SerializeField] private ColorPicker BackgroundColorPicker;
        [SerializeField] private ColorPicker SymbolColorPicker;
        /// <summary>
        /// Step treats a count below 1 as 1, which keeps the background at 0.
        /// </summary>
        [SerializeField] private int BackgroundShapeCount = 1;

        private ClanBadge preview;
        private ClanBadge.BadgeData badge;
        private Action<long> onConfirm;

        public static ClanBadgeConstructPopup Create(long icon, Action<long> onConfirm)
        {
            var popup = Instantiate(Resources.Load<ClanBadgeConstructPopup>(prefabPath));
            popup.CanExitWithNoResponse = true;
            // Init must run before any button handler, because they all use the badge and the
            // preview that it creates.
            popup.Init(icon, onConfirm);
            return popup;
        }

        private void Init(long icon, Action<long> onConfirm)
        {
            this.onConfirm = onConfirm;
            badge = ClanBadge.BadgeData.FromLong(icon);

            preview = Instantiate(ClanBadgePrefab);
            preview.SetAndStretchToParentSize(PreviewContainer);
            ShowBadge();

            // Each picker starts at the badge's current colour. Its callback stores the new colour
            // and redraws the preview at once.
            BackgroundColorPicker.Init(badge.BackgroundColor, delegate (byte color)
            {
                badge.BackgroundColor = color;
                ShowBadge();
            });
            SymbolColorPicker.Init(badge.SymbolColor, delegate (byte color)
            {
                badge.SymbolColor = color;
                ShowBadge();
            });
        }

        private void ShowBadge()
        {
            preview.Init(badge.ToLong());
        }

        public void NextBackgroundPressed()
        {
            badge.Background = Step(badge.Background, 1, BackgroundShapeCount);
            ShowBadge();
        }

        public void PreviousBackgroundPressed()
        {
            badge.Background = Step(badge.Background, -1, BackgroundShapeCount);
            ShowBadge();
        }

        public void NextSymbolPressed()
        {
            // The symbol count comes from the meta consts when each button is pressed.
            badge.Symbol = Step(badge.Symbol, 1, MetaConstsManager.metaConsts.cartelNumIcons);
            ShowBadge();
        }

        public void PreviousSymbolPressed()
        {
            badge.Symbol = Step(badge.Symbol, -1, MetaConstsManager.metaConsts.cartelNumIcons);
            ShowBadge();
        }

        public void ConfirmPressed()
        {
            if (onConfirm != null)
            {
                // The callback runs before the popup closes.
                onConfirm(badge.ToLong());
            }
            CloseButtonPressed();
        }

        // the next or previous of count values, round
        private static byte Step(byte value, int step, int count)
        {
            count = Mathf.Max(1, count);
            // C#'s % keeps the sign of the dividend, so the second add-and-mod wraps negative
            // values. Value 0, step -1, count 5: -1 % 5 is -1, plus 5 is 4, and 4 % 5 is 4. Value
            // 4, step 1: 5 % 5 is 0.
            return (byte)(((value + step) % count + count) % count);
        }
    }
}
