using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A clan's badge: a background shape and a symbol, each in one of the badge colours, packed in the clan's Icon
/// (a long: MetaCartel.Icon, ClanCreationStruct.Icon). Init(-1) shows the default badge of a new clan.
/// </summary>
public class ClanBadge : MonoBehaviour
{
    /// <summary>The colours a badge part can take (ColorPicker shows them; -1 picks the middle one).</summary>
    public static readonly Color[] CLAN_BADGE_COLORS =
    {
        new Color(0.85f, 0.20f, 0.20f),
        new Color(0.95f, 0.50f, 0.15f),
        new Color(0.95f, 0.80f, 0.20f),
        new Color(0.45f, 0.80f, 0.30f),
        new Color(0.20f, 0.65f, 0.85f),
        new Color(0.25f, 0.35f, 0.85f),
        new Color(0.60f, 0.30f, 0.80f),
        new Color(0.90f, 0.90f, 0.90f),
        new Color(0.20f, 0.20f, 0.20f),
    };

    /// <summary>A badge's parts: one byte each, packed in the low bytes of a long.</summary>
    public class BadgeData
    {
        public byte Background;
        public byte BackgroundColor;
        public byte Symbol;
        public byte SymbolColor;

        public static BadgeData FromLong(long icon)
        {
            if (icon < 0)
            {
                byte middle = (byte)(CLAN_BADGE_COLORS.Length / 2);
                return new BadgeData { BackgroundColor = middle, SymbolColor = middle };
            }
            return new BadgeData
            {
                Background = (byte)(icon & 0xFF),
                BackgroundColor = (byte)((icon >> 8) & 0xFF),
                Symbol = (byte)((icon >> 16) & 0xFF),
                SymbolColor = (byte)((icon >> 24) & 0xFF),
            };
        }

        public long ToLong()
        {
            return Background | ((long)BackgroundColor << 8) | ((long)Symbol << 16) | ((long)SymbolColor << 24);
        }
    }

    [SerializeField] private Image background;
    [SerializeField] private Image symbol;

    public BadgeData data { get; private set; }

    public void Init(long icon)
    {
        data = BadgeData.FromLong(icon);
        if (background != null)
        {
            background.color = BadgeColor(data.BackgroundColor);
        }
        if (symbol != null)
        {
            symbol.color = BadgeColor(data.SymbolColor);
        }
    }

    private static Color BadgeColor(byte index)
    {
        return CLAN_BADGE_COLORS[index < CLAN_BADGE_COLORS.Length ? index : 0];
    }

    public void SetAndStretchToParentSize(RectTransform parent)
    {
        transform.SetParent(parent, false);

        var rect = GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 0);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition3D = Vector3.zero;
        rect.offsetMax = Vector2.zero;
        rect.offsetMin = Vector2.zero;
    }
}
