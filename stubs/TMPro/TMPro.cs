// Stand-in for TextMesh Pro (TMPro: TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_InputField, TMP_InputValidator,
// TMP_FontAsset and the option enums): the text components hold their text and settings (SetText formats the
// numbers in as TMP does); sizes are estimated from the font size; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, Converted = 65535
    }

    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }

    public abstract class TMP_Asset : ScriptableObject
    {
        public int hashCode;
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset
    {
        public TMP_FontAsset() { material = new Material(new Shader("TextMeshPro/Distance Field")); }

        /// <summary>
        /// Every character counts as present in this stub, whereas TMP checks the font asset's
        /// character table.
        /// </summary>
        public bool HasCharacter(char character) { return true; }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;


        public virtual string text
        {
            get { return m_text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_text == v) return;
                m_text = v;
                havePropertiesChanged = true;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public TMP_FontAsset font { get { return m_fontAsset; } set { if (m_fontAsset == value) return; m_fontAsset = value; if (value != null) m_sharedMaterial = value.material; SetAllDirty(); } }
        public virtual Material fontSharedMaterial { get { return m_sharedMaterial != null ? m_sharedMaterial : (m_fontAsset != null ? m_fontAsset.material : null); } set { m_sharedMaterial = value; SetMaterialDirty(); } }
        /// <summary>
        /// The copy made here is stored as the shared material, so fontSharedMaterial then returns
        /// it as well. When a shared material is already set, it is returned uncopied. TMP keeps
        /// its material instance apart from the shared material.
        /// </summary>
        public Material fontMaterial { get { if (m_sharedMaterial == null) m_sharedMaterial = new Material(fontSharedMaterial); return m_sharedMaterial; } set { m_sharedMaterial = value; } }

        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; havePropertiesChanged = true; SetVerticesDirty(); } }
        /// <summary>
        /// fontScale and pixelsPerUnit are fixed at 1 in this stub, whereas TMP computes them from
        /// the font, the canvas or the mesh.
        /// </summary>
        public float fontScale => 1f;
        public float pixelsPerUnit => 1f;
        /// <summary>
        /// Only stored: no size is fitted to the rect in this stub, unlike TMP with auto sizing on.
        /// </summary>
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; havePropertiesChanged = true; } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; havePropertiesChanged = true; } }
        public HorizontalAlignmentOptions horizontalAlignment { get { return (HorizontalAlignmentOptions)((int)m_textAlignment & 0xFF); } set { m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF00) | (int)value); } }
        public VerticalAlignmentOptions verticalAlignment { get { return (VerticalAlignmentOptions)((int)m_textAlignment & 0xFF00); } set { m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF) | (int)value); } }

        public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
        public bool overrideColorTags { get; set; }
        public float lineSpacing { get; set; }
        public bool richText { get; set; } = true;
        public Vector4 margin { get; set; }
        public bool havePropertiesChanged { get; set; }
        /// <summary>
        /// A box of the estimated preferred size centred on the origin, not the bounds of a built
        /// mesh as in TMP.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(preferredWidth, preferredHeight, 0));
        public float flexibleHeight => -1;
        public float flexibleWidth => -1;
        public float minWidth => 0;
        public float minHeight => 0;
        public float maxWidth => 10000;
        public float maxHeight => 10000;
        public int layoutPriority => 0;

        // Estimated: half an em per character, one line per line break.
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in m_text.Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * m_fontSize * 0.5f;
            }
        }

        public float preferredHeight => m_text.Length == 0 ? 0 : m_text.Split('\n').Length * m_fontSize * 1.2f;

        public void SetText(string text) { this.text = text; }
        public void SetText(string text, bool syncTextInputBox) { this.text = text; }
        public void SetText(string text, float arg0) { this.text = Format(text, arg0); }
        public void SetText(string text, float arg0, float arg1) { this.text = Format(text, arg0, arg1); }
        public void SetText(string text, float arg0, float arg1, float arg2) { this.text = Format(text, arg0, arg1, arg2); }
        public void SetText(StringBuilder text) { this.text = text != null ? text.ToString() : ""; }
        public void SetText(char[] text) { this.text = text != null ? new string(text) : ""; }
        public void SetText(char[] text, int start, int length) { this.text = text != null ? new string(text, start, length) : ""; }
        public void SetCharArray(char[] sourceText) { SetText(sourceText); }
        public void SetCharArray(char[] sourceText, int start, int length) { SetText(sourceText, start, length); }

        // TMP's numeric format: {i} or {i:d} where d is the count of decimals.
        private static string Format(string format, params float[] args)
        {
            if (format == null) return "";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];
                int close = c == '{' ? format.IndexOf('}', i) : -1;
                if (close > i + 1)
                {
                    string inner = format.Substring(i + 1, close - i - 1);
                    string[] parts = inner.Split(':');
                    if (int.TryParse(parts[0], out int index) && index >= 0 && index < args.Length)
                    {
                        int decimals = parts.Length > 1 && int.TryParse(parts[1], out int d) ? d : 0;
                        sb.Append(args[index].ToString("F" + decimals, CultureInfo.InvariantCulture));
                        i = close;
                        continue;
                    }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        public Vector2 GetPreferredValues() { return new Vector2(preferredWidth, preferredHeight); }
        /// <summary>
        /// The width and height are ignored here, so no wrapping is estimated; TMP lays the text
        /// out within them.
        /// </summary>
        public Vector2 GetPreferredValues(float width, float height) { return GetPreferredValues(); }
        public Vector2 GetPreferredValues(string text) { string t = m_text; m_text = text ?? ""; Vector2 v = GetPreferredValues(); m_text = t; return v; }
        public Vector2 GetPreferredValues(string text, float width, float height) { return GetPreferredValues(text); }
        /// <summary>
        /// Rendered values are the preferred estimate in this stub, whereas TMP measures the
        /// generated characters.
        /// </summary>
        public Vector2 GetRenderedValues() { return GetPreferredValues(); }
        public Vector2 GetRenderedValues(bool onlyVisibleCharacters) { return GetPreferredValues(); }

        /// <summary>
        /// No mesh is built; only the changed flag is cleared.
        /// </summary>
        public virtual void ForceMeshUpdate() { havePropertiesChanged = false; }
        public virtual void ForceMeshUpdate(bool ignoreActiveState) { ForceMeshUpdate(); }
        public virtual void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing) { ForceMeshUpdate(); }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        public override Material materialForRendering => fontSharedMaterial;
    }

    // The world-space text: its renderer settings are held.
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text, ILayoutElement
    {
        public int sortingOrder { get { Renderer r = renderer; return r != null ? r.sortingOrder : 0; } set { Renderer r = renderer; if (r != null) r.sortingOrder = value; } }
        public int sortingLayerID { get { Renderer r = renderer; return r != null ? r.sortingLayerID : 0; } set { Renderer r = renderer; if (r != null) r.sortingLayerID = value; } }
        public Renderer renderer => GetComponent<Renderer>();
        public MeshFilter meshFilter => GetComponent<MeshFilter>();
    }

    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    // Text entry: text set from code runs onValueChanged; a tap (ActivateInputField) opens the on-screen keyboard,
    // whose text the field takes; DeactivateInputField after ActivateInputField (or Select) ends the edit and runs
    // onEndEdit; the validator is used by AppendText.
    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler, ICanvasElement, ILayoutElement
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }
        public enum InputType { Standard = 0, AutoCorrect = 1, Password = 2 }
        public enum CharacterValidation { None = 0, Digit = 1, Integer = 2, Decimal = 3, Alphanumeric = 4, Name = 5, Regex = 6, EmailAddress = 7, CustomValidator = 8 }
        public enum LineType { SingleLine = 0, MultiLineSubmit = 1, MultiLineNewline = 2 }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private TMP_InputValidator m_InputValidator;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        private bool focused;

        public TMP_Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit); } }
        /// <summary>
        /// Only stored in this stub: setting it changes no line type, keyboard or character
        /// validation, as TMP's setter does.
        /// </summary>
        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public LineType lineType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public bool readOnly { get; set; }
        public bool richText { get; set; } = true;
        public bool multiLine => lineType != LineType.SingleLine;
        public char asteriskChar { get; set; } = '*';
        public bool shouldHideMobileInput { get; set; }
        public bool isFocused => focused;
        public int caretPosition { get; set; }
        public int stringPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public float caretBlinkRate { get; set; } = 0.85f;
        public int caretWidth { get; set; } = 1;
        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 1f, 192f / 255f);
        public OnValidateInput onValidateInput { get; set; }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public SubmitEvent onSubmit { get { return m_OnSubmit; } set { m_OnSubmit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        /// <summary>
        /// Always null here, even after ActivateInputField has opened a keyboard, whereas TMP gives
        /// the keyboard it opened.
        /// </summary>
        public TouchScreenKeyboard touchScreenKeyboard => null;

        public string text { get { return m_Text; } set { SetText(value, true); } }

        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        protected void SetText(string value, bool sendCallback)
        {
            string v = value ?? string.Empty;
            if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
            if (m_Text == v) return;
            m_Text = v;
            caretPosition = stringPosition = selectionAnchorPosition = selectionFocusPosition = v.Length;
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        // Types characters at the end, through onValidateInput or the custom validator, as typing would.
        public void AppendText(string input)
        {
            if (readOnly || input == null) return;
            foreach (char raw in input)
            {
                string t = m_Text;
                int pos = t.Length;
                char c = raw;
                // Of the character validations, only CustomValidator is applied; Digit, Integer,
                // Name and the rest let any character through, whereas TMP filters typed
                // characters by them.
                if (onValidateInput != null) c = onValidateInput(t, pos, c);
                else if (characterValidation == CharacterValidation.CustomValidator && m_InputValidator != null)
                {
                    c = m_InputValidator.Validate(ref t, ref pos, c);
                    if (c == '\0') continue;
                    SetText(t, true);
                    continue;
                }
                if (c == '\0') continue;
                SetText(t + c, true);
            }
        }

        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }

        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = contentType == ContentType.Password || inputType == InputType.Password ? new string(asteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ForceLabelUpdate() { UpdateLabel(); }

        public void ActivateInputField()
        {
            if (focused || !IsActive() || !IsInteractable()) return;
            focused = true;
            m_OnSelect.Invoke(m_Text);
            SetText(TouchScreenKeyboard.Open(m_Text).text, true);
        }

        public void DeactivateInputField() { DeactivateInputField(false); }

        public void DeactivateInputField(bool clearSelection)
        {
            if (!focused) return;
            focused = false;
            m_OnEndEdit.Invoke(m_Text);
            m_OnDeselect.Invoke(m_Text);
        }

        /// <summary>
        /// shift is ignored, and the selection and string positions stay where they were; TMP moves
        /// them with the caret when shift is not held.
        /// </summary>
        public void MoveTextEnd(bool shift) { caretPosition = m_Text.Length; }
        public void MoveTextStart(bool shift) { caretPosition = 0; }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (focused) { m_OnSubmit.Invoke(m_Text); DeactivateInputField(); }
            else ActivateInputField();
        }

        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float preferredWidth => m_TextComponent != null ? m_TextComponent.preferredWidth : 0;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight => m_TextComponent != null ? m_TextComponent.preferredHeight : 0;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 1;
    }
}
