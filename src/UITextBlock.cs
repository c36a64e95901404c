/*
 * Lays out a string as lines of glyph quads drawn from a UIFont and writes them into a Unity mesh,
 * with inline colour tags, sprite tokens, scale-to-fit, four orientations and optional splitting
 * into child elements. Property setters raise NotifyPropertyChanged, and the subscribers
 * registered once in Awake route each property to OnTextChanged, Invalidate, OnMaterialChanged or
 * Initialise. Text is shaped by ConvertTextRTL into convertedText. MeasureOverride and
 * ArrangeOverride call CalculateRequiredSize, and through it UpdateLineInfo, which walks
 * convertedText with GetCharacter and fills lineInfo. BuildMesh then walks lineInfo again with
 * GetCharacter, fills the per-character vertex, UV and colour arrays, and writes the mesh,
 * clipping it when partly clipped. The static colourStack and the lineTokenInfo list are shared
 * between GetCharacter and its callers, so each layout or build pass clears them before it starts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using ZALVATIA;
using Math = System.Math;

using UnityEngine;

using UnityEngine.Rendering;

/// <summary>
/// Runs in edit mode too, so Awake, OnEnable and mesh building also happen in the editor.
/// </summary>
[ExecuteInEditMode]
public class UITextBlock : UIElement
{
	/// <summary>
	/// None draws this block's own mesh. Native creates a sibling UIGrid holding a copy of this
	/// block plus a UIImage for each sprite token, and this block stops drawing once that grid
	/// exists. Callback splits each line into a UIStackPanel of child text blocks and elements from
	/// TokenHandler, and BuildMesh never draws for it.
	/// </summary>
	public enum DecomposeMethodType
	{
		None,
		Native,
		Callback
	}

	/// <summary>
	/// One laid-out line, produced by AddLineInfo. Widths and heights are already multiplied by
	/// calculatedScale.
	/// </summary>
	private class TextLineInfo
	{
		/// <summary>
		/// Inclusive index of the line's first UTF-16 unit in convertedText.
		/// </summary>
		public int startIndex;

		/// <summary>
		/// Inclusive last index. It can be below startIndex: empty text gives a single line from 0
		/// to -1.
		/// </summary>
		public int endIndex;

		/// <summary>
		/// Words in the line, counted when a space or newline follows a non-space run. The final
		/// line gets one extra for its trailing word. Justify spreads spare width over words - 1
		/// gaps.
		/// </summary>
		public int words;

		public float width;

		public float height;

		/// <summary>
		/// Set only under verticalPack: the negated smallest glyph offsetY on the line, which moves
		/// the line up by its empty top band. Otherwise 0.
		/// </summary>
		public float yAdjust;

		/// <summary>
		/// Snapshot of the sprite tokens that GetCharacter met while this line was being built.
		/// </summary>
		public TextTokenInfo[] tokenInfo;
	}

	/// <summary>
	/// A "&lt;?name&gt;" or "&lt;?name:scale&gt;" token found in convertedText, with the atlas
	/// sprite size it resolved to.
	/// </summary>
	private class TextTokenInfo
	{
		/// <summary>
		/// Index of the token's '&lt;' in convertedText.
		/// </summary>
		private int tokenIndex;

		/// <summary>
		/// Characters from '&lt;' through '&gt;' inclusive. TokenIndex + TokenSkipLength - 1 is the
		/// '&gt;' index, which is where GetCharacter leaves the caller for this token. Example:
		/// '&lt;' at 5 and '&gt;' at 13 give 9, and the lookups match index 13.
		/// </summary>
		private int tokenSkipLength;

		/// <summary>
		/// Token text with the leading two characters and the closing '&gt;' removed, e.g.
		/// "&lt;?icon:2&gt;" is kept as "icon:2".
		/// </summary>
		private string token;

		private UIAtlas atlas;

		private float width;

		private float height;

		private UIElement element;

		public string Token
		{
			get
			{
				return this.token;
			}
		}

		public int TokenIndex
		{
			get
			{
				return this.tokenIndex;
			}
		}

		public int TokenSkipLength
		{
			get
			{
				return this.tokenSkipLength;
			}
		}

		public UIAtlas Atlas
		{
			get
			{
				return this.atlas;
			}
		}

		public float Width
		{
			get
			{
				return this.width;
			}
		}

		public float Height
		{
			get
			{
				return this.height;
			}
		}

		/// <summary>
		/// Filled in by PopulateDecomposedGrid with the UIImage standing for this token. BuildMesh
		/// moves it to the token's cursor position.
		/// </summary>
		public UIElement Element
		{
			get
			{
				return this.element;
			}
			set
			{
				this.element = value;
			}
		}

		public TextTokenInfo(int startIndex, int endIndex, string token)
		{
			this.tokenIndex = startIndex;
			this.tokenSkipLength = endIndex - startIndex + 1;
			// Substring(2, Length - 3) strips "<?" and ">". The token must be at least three
			// characters long.
			this.token = token.Substring(2, token.Length - 3);
			this.atlas = null;
			this.width = 0f;
			this.height = 0f;
		}

		public TextTokenInfo(int startIndex, int endIndex, string token, UIAtlas atlas, float width, float height)
		{
			this.tokenIndex = startIndex;
			this.tokenSkipLength = endIndex - startIndex + 1;
			// Width and height are the atlas sprite's pixel size times the optional ":scale"
			// suffix, or zero when no atlas holds the sprite.
			this.token = token.Substring(2, token.Length - 3);
			this.atlas = atlas;
			this.width = width;
			this.height = height;
		}
	}

	/// <summary>
	/// Default is resolved through ResolvedFontScheme to the static defaultFontScheme.
	/// </summary>
	public enum FontSchemeType
	{
		Default,
		LightMono,
		DarkMono,
		LightColour,
		DarkColour
	}

	/// <summary>
	/// Down scales only when the text is larger than the constraint, Up only when it is smaller,
	/// and Both always. UpdateLineInfo applies scaling only when at least one constraint dimension
	/// is finite.
	/// </summary>
	public enum ScaleToFitType
	{
		None,
		Down,
		Up,
		Both
	}

	/// <summary>
	/// Justify adds (render width - line width) / (words - 1) after each space. CenterAsianLeft
	/// centres the line unless LanguageManager reports an Asian game language, in which case it
	/// stays left aligned.
	/// </summary>
	public enum TextHorizontalAlignmentType
	{
		Left,
		Center,
		Right,
		Justify,
		CenterAsianLeft
	}

	public enum TextVerticalAlignmentType
	{
		Top,
		Center,
		Bottom
	}

	/// <summary>
	/// Left and Right run lines along the vertical axis, so layout swaps the width and height
	/// constraints. UpsideDown runs both axes in reverse.
	/// </summary>
	public enum TextOrientationType
	{
		Normal,
		Right,
		Left,
		UpsideDown
	}

	/// <summary>
	/// Raw text, including colour and sprite tags. Layout and the mesh read convertedText instead.
	/// </summary>
	[SerializeField]
	protected string text = string.Empty;

	/// <summary>
	/// Key passed to TextManager.Msg. When it is non-empty, OnEnable and any change to it overwrite
	/// Text with the looked-up string.
	/// </summary>
	[SerializeField]
	protected string textManagerMessage = string.Empty;

	/// <summary>
	/// Disables width-based wrapping in UpdateLineInfo. Newline characters still start new lines.
	/// It also selects the single-line scale-to-fit path.
	/// </summary>
	[SerializeField]
	protected bool singleLine;

	[SerializeField]
	protected ScaleToFitType scaleToFit;

	/// <summary>
	/// When set, AddLineInfo sizes each line from the glyph extents actually on it rather than from
	/// the font's line height.
	/// </summary>
	[SerializeField]
	protected bool verticalPack;

	/// <summary>
	/// Extra line spacing, passed through UIUtility.AdjustForDefinition and scaled, added to every
	/// non-empty line with or without verticalPack.
	/// </summary>
	[SerializeField]
	protected float verticalPackSpacing;

	[SerializeField]
	protected TextHorizontalAlignmentType textHorizontalAlignment;

	[SerializeField]
	protected TextVerticalAlignmentType textVerticalAlignment;

	[SerializeField]
	protected TextOrientationType textOrientation;

	[SerializeField]
	protected Color fontColour = Color.white;

	[SerializeField]
	protected Color fontSecondaryColour = Color.black;

	/// <summary>
	/// Used as _ShadowColor only when the material also exposes _OutlineColor. Otherwise the shadow
	/// takes the secondary colour.
	/// </summary>
	[SerializeField]
	protected Color fontTertiaryColour = new Color(0f, 0f, 0f, 0.5f);

	[SerializeField]
	protected UIFontStyle fontStyle;

	/// <summary>
	/// Toggles the OUTLINE_ON shader keyword. It also adds 1 to the batch key, so outlined and
	/// plain blocks on the same texture get different shared materials.
	/// </summary>
	[SerializeField]
	protected bool materialOutline;

	[SerializeField]
	protected float fontScale = 1f;

	/// <summary>
	/// fitScale * fontScale * font.ScaleAdjustment, set by UpdateLineInfo and read by EndAdjust,
	/// AddLineInfo and BuildMesh, so a mesh build relies on a previous layout pass. Example: 1 *
	/// 1.5 * 0.8 = 1.2.
	/// </summary>
	private float calculatedScale = 1f;

	/// <summary>
	/// Scale chosen by scale-to-fit, 1 when none applies. Sprite images and token advances in
	/// BuildMesh are multiplied by it.
	/// </summary>
	private float fitScale = 1f;

	[SerializeField]
	protected UIFont.FontSpacing fontSpacing;

	[SerializeField]
	protected DecomposeMethodType decomposeMethod;

	[SerializeField]
	protected FontSchemeType fontScheme;

	[SerializeField]
	protected bool castShadows;

	[SerializeField]
	protected bool receiveShadows;

	/// <summary>
	/// UIMaterialManager.ShouldBatch on this group decides whether the material is retained from
	/// the manager and must be released, or is a private copy that must be destroyed.
	/// </summary>
	[SerializeField]
	protected int batchingGroup;

	/// <summary>
	/// Owned by this block: created by Initialise and destroyed by CleanUp.
	/// </summary>
	protected Mesh sharedMesh;

	/// <summary>
	/// Either a material retained from UIMaterialManager or a private new Material. Every release
	/// path checks ShouldBatch to decide which of the two it holds.
	/// </summary>
	protected Material sharedMaterial;

	/// <summary>
	/// Obtained from the UI manager and handed back through ReleaseMeshInfo in CleanUp(true).
	/// </summary>
	protected MeshFilter meshFilter;

	protected MeshRenderer meshRenderer;

	/// <summary>
	/// Static, so one stack is shared by every text block. GetCharacter pushes on "&lt;#hex&gt;"
	/// and pops on "&lt;/...&gt;". UpdateLineInfo clears it, and BuildMesh clears it and seeds
	/// white, so colours seen during a pass come only from that pass.
	/// </summary>
	private static Stack<Color> colourStack = new Stack<Color>();

	/// <summary>
	/// Text after RTL shaping. Every index in lineInfo, in token infos and in the per-character
	/// arrays refers to this string, not to text.
	/// </summary>
	private string convertedText = string.Empty;

	/// <summary>
	/// Rebuilt from scratch on every UpdateLineInfo call.
	/// </summary>
	private List<TextLineInfo> lineInfo = new List<TextLineInfo>(3);

	/// <summary>
	/// Tokens GetCharacter has found since the last AddLineInfo. AddLineInfo copies them into the
	/// line and clears the list.
	/// </summary>
	private List<TextTokenInfo> lineTokenInfo = new List<TextTokenInfo>(4);

	private UIStackPanel decomposedStackPanel;

	private UIGrid decomposedGrid;

	/// <summary>
	/// One slot per convertedText unit: x and y give the quad origin in layout space (y down), z
	/// and w its signed size for the orientation. Whitespace and unused slots hold zero.
	/// </summary>
	private Vector4[] vertices;

	/// <summary>
	/// UV origin in x and y, UV extent in z and w.
	/// </summary>
	private Vector4[] uvs;

	private Color[] colours;

	/// <summary>
	/// Marks glyphs the font reports as flipped, which swaps the UV corners used for the quad.
	/// </summary>
	private bool[] flipped;

	/// <summary>
	/// Four mesh vertices and six triangle indices per slot. These buffers are reused while the
	/// slot count is unchanged.
	/// </summary>
	private Vector3[] meshVertices;

	private int[] meshTriangles;

	private Vector2[] meshUVs;

	private Color[] meshColours;

	/// <summary>
	/// Group whose material is currently held. The BatchingGroup setter saves the old value here,
	/// so the material is released from the group it came from.
	/// </summary>
	private int prevBatchingGroup;

	/// <summary>
	/// Set once Initialise has run with a font. CleanUp releases the material and mesh only while
	/// it is true.
	/// </summary>
	private bool initialised;

	/// <summary>
	/// Guards MeasureOverride so that adding decomposed children during
	/// PopulateDecomposedStackPanel does not start another decomposition.
	/// </summary>
	private bool inDecompose;

	/// <summary>
	/// Code GetCharacter returns for a sprite token. Layout and BuildMesh then find the token whose
	/// '&gt;' index equals the current index.
	/// </summary>
	private static readonly int specialCharacterImage = 17;

	protected static FontSchemeType defaultFontScheme = FontSchemeType.LightMono;

	/// <summary>
	/// Used by Callback decomposition. It receives the token text (without "&lt;?" and "&gt;") and
	/// the line height, and the element it returns is added to the line panel.
	/// </summary>
	private Func<string, float, UIElement> tokenHandler;

	public string Text
	{
		get
		{
			return this.text;
		}
		// Change detection compares the value before UIFont.ValidateString runs. The notification
		// reaches OnTextChanged through the subscriber registered in Awake.
		set
		{
			if (this.text != value)
			{
				UIFont.ValidateString(ref value);
				this.text = value;
				NotifyPropertyChanged("Text");
			}
		}
	}

	public string TextManagerMessage
	{
		get
		{
			return this.textManagerMessage;
		}
		set
		{
			if (this.textManagerMessage != value)
			{
				this.textManagerMessage = value;
				NotifyPropertyChanged("TextManagerMessage");
			}
		}
	}

	public bool SingleLine
	{
		get
		{
			return this.singleLine;
		}
		set
		{
			if (this.singleLine != value)
			{
				this.singleLine = value;
				NotifyPropertyChanged("SingleLine");
			}
		}
	}

	public ScaleToFitType ScaleToFit
	{
		get
		{
			return this.scaleToFit;
		}
		set
		{
			if (this.scaleToFit != value)
			{
				this.scaleToFit = value;
				NotifyPropertyChanged("ScaleToFit");
			}
		}
	}

	public bool VerticalPack
	{
		get
		{
			return this.verticalPack;
		}
		set
		{
			if (this.verticalPack != value)
			{
				this.verticalPack = value;
				NotifyPropertyChanged("VerticalPack");
			}
		}
	}

	public float VerticalPackSpacing
	{
		get
		{
			return this.verticalPackSpacing;
		}
		set
		{
			if (this.verticalPackSpacing != value)
			{
				this.verticalPackSpacing = value;
				NotifyPropertyChanged("VerticalPackSpacing");
			}
		}
	}

	public TextHorizontalAlignmentType TextHorizontalAlignment
	{
		get
		{
			return this.textHorizontalAlignment;
		}
		set
		{
			if (this.textHorizontalAlignment != value)
			{
				this.textHorizontalAlignment = value;
				NotifyPropertyChanged("TextHorizontalAlignment");
			}
		}
	}

	public TextVerticalAlignmentType TextVerticalAlignment
	{
		get
		{
			return this.textVerticalAlignment;
		}
		set
		{
			if (this.textVerticalAlignment != value)
			{
				this.textVerticalAlignment = value;
				NotifyPropertyChanged("TextVerticalAlignment");
			}
		}
	}

	public TextOrientationType TextOrientation
	{
		get
		{
			return this.textOrientation;
		}
		set
		{
			if (this.textOrientation != value)
			{
				this.textOrientation = value;
				NotifyPropertyChanged("TextOrientation");
			}
		}
	}

	public Color FontColour
	{
		get
		{
			return this.fontColour;
		}
		set
		{
			if (this.fontColour != value)
			{
				this.fontColour = value;
				NotifyPropertyChanged("FontColour");
			}
		}
	}

	public Color FontSecondaryColour
	{
		get
		{
			return this.fontSecondaryColour;
		}
		set
		{
			if (this.fontSecondaryColour != value)
			{
				this.fontSecondaryColour = value;
				NotifyPropertyChanged("FontSecondaryColour");
			}
		}
	}

	public Color FontTertiaryColour
	{
		get
		{
			return this.fontTertiaryColour;
		}
		set
		{
			if (this.fontTertiaryColour != value)
			{
				this.fontTertiaryColour = value;
				NotifyPropertyChanged("FontTertiaryColour");
			}
		}
	}

	public UIFontStyle FontStyle
	{
		get
		{
			return this.fontStyle;
		}
		set
		{
			if (this.fontStyle != value)
			{
				this.fontStyle = value;
				NotifyPropertyChanged("FontStyle");
			}
		}
	}

	public bool MaterialOutline
	{
		get
		{
			return this.materialOutline;
		}
		set
		{
			if (this.materialOutline != value)
			{
				this.materialOutline = value;
				NotifyPropertyChanged("MaterialOutline");
			}
		}
	}

	public float FontScale
	{
		get
		{
			return this.fontScale;
		}
		set
		{
			if (this.fontScale != value)
			{
				this.fontScale = value;
				NotifyPropertyChanged("FontScale");
			}
		}
	}

	public UIFont.FontSpacing FontSpacing
	{
		get
		{
			return this.fontSpacing;
		}
		set
		{
			if (this.fontSpacing != value)
			{
				this.fontSpacing = value;
				NotifyPropertyChanged("FontSpacing");
			}
		}
	}

	public DecomposeMethodType DecomposeMethod
	{
		get
		{
			return this.decomposeMethod;
		}
		set
		{
			if (this.decomposeMethod != value)
			{
				this.decomposeMethod = value;
				NotifyPropertyChanged("DecomposeMethod");
			}
		}
	}

	public FontSchemeType FontScheme
	{
		get
		{
			return this.fontScheme;
		}
		set
		{
			if (this.fontScheme != value)
			{
				this.fontScheme = value;
				NotifyPropertyChanged("FontScheme");
			}
		}
	}

	public FontSchemeType ResolvedFontScheme
	{
		get
		{
			// Default defers to the static scheme shared by all blocks.
			if (this.fontScheme == FontSchemeType.Default)
			{
				return UITextBlock.defaultFontScheme;
			}
			return this.fontScheme;
		}
	}

	public bool CastShadows
	{
		get
		{
			return this.castShadows;
		}
		set
		{
			if (this.castShadows != value)
			{
				this.castShadows = value;
				NotifyPropertyChanged("CastShadows");
			}
		}
	}

	public bool ReceiveShadows
	{
		get
		{
			return this.receiveShadows;
		}
		set
		{
			if (this.receiveShadows != value)
			{
				this.receiveShadows = value;
				NotifyPropertyChanged("ReceiveShadows");
			}
		}
	}

	public static FontSchemeType DefaultFontScheme
	{
		get
		{
			return UITextBlock.defaultFontScheme;
		}
		// Changing the static default does not invalidate blocks that already exist.
		set
		{
			UITextBlock.defaultFontScheme = value;
		}
	}

	public int BatchingGroup
	{
		get
		{
			return this.batchingGroup;
		}
		set
		{
			if (this.batchingGroup != value)
			{
				// The old group is saved before it is overwritten so OnBatchingGroupChanged can
				// release the material from it.
				this.prevBatchingGroup = this.batchingGroup;
				this.batchingGroup = value;
				NotifyPropertyChanged("BatchingGroup");
			}
		}
	}

	/// <summary>
	/// Called by UpdateTextFromManager with the message key and the localised string, and its
	/// return value becomes Text. With several handlers, the delegate call yields only the last
	/// handler's result.
	/// </summary>
	public event Func<string, string, string> onFormatTextEvent;

	public Func<string, float, UIElement> TokenHandler
	{
		set
		{
			this.tokenHandler = value;
		}
	}

	public Vector2 LastCharacterExtents
	{
		get
		{
			float height = 0f;
			float width = 0f;
			for (int i = 0; i < this.lineInfo.Count; i++)
			{
				width = this.lineInfo[i].width;
				height += this.lineInfo[i].height;
			}
			return new Vector2(width, height);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Subscribers are type-wide, so they are registered once and a static flag bit records
		// that. Later instances skip straight to the RTL conversion.
		if ((UIElement.propertyChangedSubscriberFlags & UIElement.PropertyChangedSubscriberFlags.UITextBlock) == UIElement.PropertyChangedSubscriberFlags.Empty)
		{
			new PropertyChangedSubscriber<UITextBlock>("Text").Do(delegate(UITextBlock x)
			{
				x.OnTextChanged();
			});
			new PropertyChangedSubscriber<UITextBlock>("TextManagerMessage").Do(delegate(UITextBlock x)
			{
				x.UpdateTextFromManager();
			});
			new PropertyChangedSubscriber<UITextBlock>("SingleLine").Do(delegate(UITextBlock x)
			{
				// Layout-affecting properties all request the same invalidation flag value.
				x.Invalidate((InvalidateFlags)21);
			});
			new PropertyChangedSubscriber<UITextBlock>("ScaleToFit").Do(delegate(UITextBlock x)
			{
				x.Invalidate((InvalidateFlags)21);
			});
			new PropertyChangedSubscriber<UITextBlock>("VerticalPack").Do(delegate(UITextBlock x)
			{
				x.Invalidate((InvalidateFlags)21);
			});
			new PropertyChangedSubscriber<UITextBlock>("VerticalPackSpacing").Do(delegate(UITextBlock x)
			{
				x.Invalidate((InvalidateFlags)21);
			});
			new PropertyChangedSubscriber<UITextBlock>("TextHorizontalAlignment").Do(delegate(UITextBlock x)
			{
				x.Invalidate((InvalidateFlags)21);
			});
			new PropertyChangedSubscriber<UITextBlock>("TextVerticalAlignment").Do(delegate(UITextBlock x)
			{
				x.Invalidate((InvalidateFlags)21);
			});
			new PropertyChangedSubscriber<UITextBlock>("TextOrientation").Do(delegate(UITextBlock x)
			{
				x.Invalidate((InvalidateFlags)21);
			});
			// FontStyle is registered twice: the first subscriber invalidates layout and the
			// second re-runs Initialise for the new font's material.
			new PropertyChangedSubscriber<UITextBlock>("FontStyle").Do(delegate(UITextBlock x)
			{
				x.Invalidate((InvalidateFlags)21);
			});
			new PropertyChangedSubscriber<UITextBlock>("MaterialOutline").Do(delegate(UITextBlock x)
			{
				x.OnMaterialChanged();
			});
			new PropertyChangedSubscriber<UITextBlock>("FontStyle").Do(delegate(UITextBlock x)
			{
				x.Initialise();
			});
			new PropertyChangedSubscriber<UITextBlock>("FontColour").Do(delegate(UITextBlock x)
			{
				x.OnMaterialChanged();
			});
			new PropertyChangedSubscriber<UITextBlock>("FontSecondaryColour").Do(delegate(UITextBlock x)
			{
				x.OnMaterialChanged();
			});
			new PropertyChangedSubscriber<UITextBlock>("FontTertiaryColour").Do(delegate(UITextBlock x)
			{
				x.OnMaterialChanged();
			});
			new PropertyChangedSubscriber<UITextBlock>("FontScale").Do(delegate(UITextBlock x)
			{
				x.Invalidate((InvalidateFlags)21);
			});
			new PropertyChangedSubscriber<UITextBlock>("FontSpacing").Do(delegate(UITextBlock x)
			{
				x.Invalidate((InvalidateFlags)21);
			});
			new PropertyChangedSubscriber<UITextBlock>("CastShadows").Do(delegate(UITextBlock x)
			{
				x.OnCastShadowsChanged(x.CastShadows);
			});
			new PropertyChangedSubscriber<UITextBlock>("ReceiveShadows").Do(delegate(UITextBlock x)
			{
				x.OnReceiveShadowsChanged(x.ReceiveShadows);
			});
			new PropertyChangedSubscriber<UITextBlock>("BatchingGroup").Do(delegate(UITextBlock x)
			{
				x.OnBatchingGroupChanged(x.prevBatchingGroup);
			});
			new PropertyChangedSubscriber<UITextBlock>("DecomposeMethod").Do(delegate(UITextBlock x)
			{
				x.OnTextChanged();
			});
			// A single listener serves every text block, because FontChanged walks all instances
			// itself.
			EventSet.EventDelegate listener = delegate
			{
				UITextBlock.FontChanged();
			};
			EventManager.AddListener("FontChanged", listener);
			// The flag is set only after every subscriber exists, so a second instance never
			// registers duplicates.
			UIElement.propertyChangedSubscriberFlags |= UIElement.PropertyChangedSubscriberFlags.UITextBlock;
		}
		// Builds convertedText from the serialized text before the first layout, since that pass
		// reads only convertedText.
		this.ConvertTextRTL();
	}

	/// <summary>
	/// Rebuilds the material for each text block that is active in the hierarchy and uses a System
	/// or Dynamic font. Resources.FindObjectsOfTypeAll also returns inactive objects, hence the
	/// ActiveInHierarchy filter.
	/// </summary>
	private static void FontChanged()
	{
		UITextBlock[] textBlocks = Resources.FindObjectsOfTypeAll<UITextBlock>();
		foreach (UITextBlock textBlock in textBlocks)
		{
			if (!textBlock.ReadFlag(UIElement.CoreFlags.ActiveInHierarchy))
			{
				continue;
			}
			UIFont font = (textBlock.fontStyle != null) ? textBlock.fontStyle.font : null;
			if (font == null || (font.Type != UIFont.FontType.System && font.Type != UIFont.FontType.Dynamic))
			{
				continue;
			}
			textBlock.Invalidate((InvalidateFlags)23);
			// The old material is returned by the same route it was obtained, either the manager
			// release or Destroy, before it is replaced.
			if ((bool)textBlock.sharedMaterial)
			{
				if (UIMaterialManager.ShouldBatch(textBlock.batchingGroup))
				{
					MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(textBlock.sharedMaterial, textBlock);
				}
				else
				{
					UnityEngine.Object.Destroy(textBlock.sharedMaterial);
				}
				textBlock.sharedMaterial = null;
			}
			textBlock.Initialise();
			if (UIMaterialManager.ShouldBatch(textBlock.batchingGroup))
			{
				// Batch key is the texture's instance ID plus 1 when outlined, matching the key
				// Initialise and OnMaterialChanged compute.
				Texture mainTexture = ((bool)font.FontMaterial) ? font.FontMaterial.mainTexture : null;
				int batchKey = ((bool)mainTexture) ? mainTexture.GetInstanceID() : 0;
				batchKey += ((textBlock.materialOutline) ? 1 : 0);
				textBlock.sharedMaterial = UIMaterialManager.RetainSharedMaterial(font.FontMaterial, textBlock.batchingGroup, textBlock.fontColour, textBlock, batchKey);
			}
			else
			{
				textBlock.sharedMaterial = new Material(font.FontMaterial);
			}
			// System fonts draw from UIFontManager's shared atlas. The font info is resized to
			// that atlas, and its request string and character map are emptied so glyph data is
			// requested again.
			if (font.Type == UIFont.FontType.System)
			{
				Texture2D atlasTexture = UIFontManager.FontAtlasTexture();
				textBlock.sharedMaterial.mainTexture = atlasTexture;
				if (font != null && font.FontInfo != null && atlasTexture != null)
				{
					font.FontInfo.scaleW = atlasTexture.width;
					font.FontInfo.scaleH = atlasTexture.height;
					font.FontInfo.requestString.Length = 0;
					font.FontInfo.characterMap.Clear();
				}
			}
			// Shader keywords are copied from the font material, and the colour is reapplied on
			// the rebuilt material.
			textBlock.meshRenderer.sharedMaterial = textBlock.sharedMaterial;
			textBlock.meshRenderer.sharedMaterial.shaderKeywords = font.FontMaterial.shaderKeywords;
			textBlock.meshRenderer.sharedMaterial.color = textBlock.fontColour;
		}
	}

	/// <summary>
	/// Creates only what is missing: mesh, filter, renderer and material. It does nothing unless
	/// the block is active in the hierarchy and has a font, in which case initialised stays false.
	/// </summary>
	public void Initialise()
	{
		if (ReadFlag(UIElement.CoreFlags.ActiveInHierarchy))
		{
			UIFont font = (this.fontStyle != null) ? this.fontStyle.font : null;
			if (!(font == null))
			{
				if (this.sharedMesh == null)
				{
					this.sharedMesh = new Mesh();
					// Marked dynamic because BuildMesh rewrites this mesh on every rebuild.
					this.sharedMesh.MarkDynamic();
				}
				if (this.meshFilter == null)
				{
					this.meshFilter = ZALVATIA.UIManager.ObtainMeshFilter(this);
				}
				if (this.meshRenderer == null)
				{
					this.meshRenderer = ZALVATIA.UIManager.ObtainMeshRenderer(this, this.batchingGroup);
				}
				if ((bool)this.meshRenderer)
				{
					this.meshRenderer.shadowCastingMode = (this.castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off);
					this.meshRenderer.receiveShadows = this.receiveShadows;
					this.meshRenderer.lightProbeUsage = LightProbeUsage.Off;
					this.meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
					// Initialises the font lazily when its material, texture or info is absent, so
					// the material below can be copied from it.
					if (font.FontMaterial == null || font.FontMaterial.mainTexture == null || font.FontInfo == null)
					{
						font.Init(ZALVATIA.UIManager.Definition, this.fontStyle);
					}
					if (this.sharedMaterial == null)
					{
						if (UIMaterialManager.ShouldBatch(this.batchingGroup))
						{
							Texture texture = null;
							if (font.Type == UIFont.FontType.System)
							{
								texture = UIFontManager.FontAtlasTexture();
							}
							else
							{
								texture = ((bool)font.FontMaterial) ? font.FontMaterial.mainTexture : null;
							}
							// Blocks with the same texture and outline flag in one batching group
							// share a material through this key.
							int batchKey = ((bool)texture) ? texture.GetInstanceID() : 0;
							batchKey += ((materialOutline) ? 1 : 0);
							this.sharedMaterial = UIMaterialManager.RetainSharedMaterial(font.FontMaterial, this.batchingGroup, this.fontColour, this, batchKey);
						}
						else
						{
							this.sharedMaterial = new Material(font.FontMaterial);
							// A private copy of a System font's material must point at the shared
							// font atlas, because glyph UVs refer to that atlas.
							if (font.Type == UIFont.FontType.System)
							{
								this.sharedMaterial.mainTexture = UIFontManager.FontAtlasTexture();
							}
						}
					}
					this.meshRenderer.sharedMaterial = this.sharedMaterial;
					// Copying the font's keywords drops any OUTLINE_ON set earlier. BuildMesh
					// calls OnMaterialChanged after Initialise to put it back.
					this.meshRenderer.sharedMaterial.shaderKeywords = font.FontMaterial.shaderKeywords;
					this.meshRenderer.sharedMaterial.color = fontColour;
				}
				if ((bool)this.meshFilter)
				{
					this.meshFilter.sharedMesh = this.sharedMesh;
				}
				this.initialised = true;
			}
		}
	}

	/// <summary>
	/// releaseComponents returns filter and renderer to the manager and drops every per-character
	/// buffer, so the next BuildMesh reallocates them. Material and mesh are freed only while
	/// initialised is true.
	/// </summary>
	private void CleanUp(bool releaseComponents, bool immediate = false)
	{
		if (releaseComponents)
		{
			ZALVATIA.UIManager.ReleaseMeshInfo(this, immediate);
			this.vertices = null;
			this.uvs = null;
			this.colours = null;
			this.flipped = null;
			this.meshFilter = null;
			this.meshRenderer = null;
			this.meshVertices = null;
			this.meshUVs = null;
			this.meshColours = null;
			this.meshTriangles = null;
		}
		if (initialised)
		{
			if ((bool)this.sharedMaterial)
			{
				if (UIMaterialManager.ShouldBatch(this.batchingGroup))
				{
					// The batched release is skipped when no valid manager instance exists.
					if (MonoSingletonAuto<UIMaterialManager>.ValidInstance())
					{
						MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(this.sharedMaterial, this);
					}
				}
				else
				{
					UnityEngine.Object.Destroy(this.sharedMaterial);
				}
				this.sharedMaterial = null;
			}
			if ((bool)this.sharedMesh)
			{
				UnityEngine.Object.Destroy(this.sharedMesh);
				this.sharedMesh = null;
			}
			this.initialised = false;
		}
	}

	protected void OnFontSchemeChanged()
	{
		Invalidate((InvalidateFlags)21);
	}

	/// <summary>
	/// Cancels pending destruction of the mesh components released in OnDisable and resyncs
	/// prevBatchingGroup with the serialized group. It refreshes text from the manager before
	/// invalidating render and mesh.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		ZALVATIA.UIManager.CancelMeshComponentDestruction(this);
		this.prevBatchingGroup = this.batchingGroup;
		this.inDecompose = false;
		this.UpdateTextFromManager();
		InvalidateRender();
		InvalidateMesh();
	}

	protected override void OnDisable()
	{
		// Full release, so a disabled block holds no renderer, mesh or material.
		CleanUp(true);
		base.OnDisable();
	}

	/// <summary>
	/// Sized to convertedText.Length, tags included. BuildMesh advances one slot per GetCharacter
	/// result, which never exceeds one per unit. Must be re-run whenever convertedText changes.
	/// </summary>
	private void AllocateTextArrays()
	{
		int length = this.convertedText.Length;
		this.vertices = new Vector4[length];
		this.uvs = new Vector4[length];
		this.colours = new Color[length];
		this.flipped = new bool[length];
	}

	/// <summary>
	/// Gathers every character the font has no glyph information for into the font's request
	/// string, then asks the font once to render them. Tab, newline and carriage return are
	/// skipped.
	/// </summary>
	private void ProcessDynamicFontCharacters(string text)
	{
		UIFont.CharInformation charInfo = null;
		UIFont font = this.fontStyle.font;
		bool requested = false;
		if (font.FontInfo != null)
		{
			int lastIndex = text.Length - 1;
			for (int i = 0; i <= lastIndex; i++)
			{
				char ch = text[i];
				switch (ch)
				{
				case '\t':
				case '\n':
				case '\r':
					break;
				default:
				{
					int characterUtf;
					// SplitMultiCodePointString may move i to the last unit of a multi-unit
					// sequence and returns that sequence, or null for a single code point. It
					// reads the field, which is the same string passed in at the only call site.
					string multiCodePoint = UIFontManager.SplitMultiCodePointString(this.convertedText, ref i, out characterUtf, lastIndex);
					if (!font.GetCharacterInformation(characterUtf, out charInfo))
					{
						string request = multiCodePoint ?? char.ConvertFromUtf32(characterUtf);
						font.FontInfo.requestString.Append(request);
						requested = true;
					}
					break;
				}
				}
			}
		}
		if (requested)
		{
			font.RequestCharactersInTexture(this.fontStyle);
		}
	}

	private void UpdateTextFromManager()
	{
		// Nothing happens when the key is empty or the lookup returns an empty string, so the
		// current Text is kept.
		if (!(textManagerMessage == string.Empty))
		{
			string text = TextManager.Msg(textManagerMessage);
			if (!(text == string.Empty))
			{
				UIFont.ValidateString(ref text);
				if (this.onFormatTextEvent != null)
				{
					text = this.onFormatTextEvent(textManagerMessage, text);
				}
				// Goes through the Text setter, which notifies only if the value actually changed.
				Text = text;
			}
		}
	}

	/// <summary>
	/// For System fonts only, and only if some character is right-to-left, the whole string is
	/// rebuilt once. Tag segments are copied verbatim, and the text between them is passed through
	/// UIFont.ArabicShaping.
	/// </summary>
	private void ConvertTextRTL()
	{
		string text = this.text;
		if (this.fontStyle != null && this.fontStyle.font.Type == UIFont.FontType.System)
		{
			string source = text;
			for (int i = 0; i < source.Length; i++)
			{
				char character = source[i];
				if (!RTLService.RTL.IsRTL(character))
				{
					continue;
				}
				int length = text.Length;
				StringBuilder stringBuilder = new StringBuilder(length);
				int segmentLength = 0;
				int position = 0;
				// The 1000-iteration limit bounds the work for very long or malformed input. Trace
				// of "X<#FF0000>Y</>": "X" is shaped, the 9-character colour tag copied, "Y"
				// shaped, and "</>" copied.
				for (int remaining = 1000; remaining > 0 && position < length; remaining--)
				{
					int tagStart = text.IndexOf('<', position);
					if (tagStart == position)
					{
						// A '<' followed by '#', the alternate marker code GetCharacter also
						// accepts, or '/' starts a tag copied through its '>'. An unterminated tag
						// is copied to the end, and any other '<' is copied alone.
						if (tagStart != length - 1 && (text[tagStart + 1] == '#' || text[tagStart + 1] == 65283 || text[tagStart + 1] == '/'))
						{
							int tagEnd = text.IndexOf('>', position);
							if (tagEnd > tagStart)
							{
								segmentLength = tagEnd + 1 - position;
							}
							else
							{
								segmentLength = length - position;
							}
						}
						else
						{
							segmentLength = 1;
						}
						stringBuilder.Append(text, position, segmentLength);
					}
					else
					{
						int tagEnd = text.IndexOf('>', position);
						if (tagStart > position)
						{
							// A stray '>' before the next '<' ends the shaped run just before it.
							// With no '<' left, the rest of the string is shaped as one run.
							if (tagEnd > position && tagEnd < tagStart)
							{
								segmentLength = tagEnd - position;
							}
							else
							{
								segmentLength = tagStart - position;
							}
						}
						else
						{
							segmentLength = length - position;
						}
						stringBuilder.Append(UIFont.ArabicShaping(text.Substring(position, segmentLength)));
					}
					position += segmentLength;
				}
				text = stringBuilder.ToString();
				// The first right-to-left character triggers conversion of the entire string, so
				// the outer scan stops.
				break;
			}
		}
		this.convertedText = text;
	}

	/// <summary>
	/// Greedy wrapping over convertedText. Break points are recorded after each word and, for
	/// Japanese or Chinese, before any character CanLineBreak allows. When the line passes
	/// constraintWidth plus 0.01, it is emitted up to the last break point. A line with no break
	/// point keeps growing past the constraint.
	/// </summary>
	private void UpdateLineInfo(float constraintWidth, float constraintHeight, float fitScale)
	{
		UIFont font = (fontStyle != null) ? fontStyle.font : null;
		if (!(font == null))
		{
			lineInfo.Clear();
			lineTokenInfo.Clear();
			colourStack.Clear();
			if (font.FontMaterial == null || font.FontInfo == null)
			{
				font.Init(ZALVATIA.UIManager.Definition, this.fontStyle);
			}
			int index = 0;
			int words = 0;
			int breakIndex = 0;
			float breakWidth = 0f;
			float wordWidth = 0f;
			float lineWidth = 0f;
			float maxLineWidth = 0f;
			int lineStart = 0;
			bool inWhitespace = true;
			bool noBreakPoint = true;
			int prevCharacter = 0;
			bool specialLineBreaks = HasSpecialCaseForLineBreaks();
			bool breakBeforeCharacter = false;
			bool firstOnLine = true;
			int imageIndex = 0;
			// Example: fitScale 1, fontScale 1.5 and ScaleAdjustment 0.8 give 1.2. The line height
			// is (font lineHeight + midline) * 1.2, where midline adds outline and drop shadow
			// size times DynamicFontScaler.
			calculatedScale = fitScale * this.fontScale * font.ScaleAdjustment;
			this.fitScale = fitScale;
			float midline = (font.FontInfo.midlineAdjust + (font.OutlineSize + font.DropShadowSize) * font.DynamicFontScaler) * 1f;
			float lineHeight = (font.FontInfo.lineHeight + midline) * calculatedScale;
			float previousLineHeight = lineHeight;
			float endAdjust = 0f;
			int characterUtf32 = 0;
			for (index = 0; index < convertedText.Length; index++)
			{
				string characterString = GetCharacter(ref index, out characterUtf32, convertedText.Length - 1);
				// A zero code means a tag consumed at the end of the range with no visible
				// character. prevCharacter is reset so no kerning pair spans it.
				if (characterUtf32 == 0)
				{
					prevCharacter = 0;
					continue;
				}
				if (specialLineBreaks && CanLineBreak(characterUtf32, prevCharacter))
				{
					// The break point is just before this character, so the wrapped line will
					// start on it.
					breakIndex = index - 1;
					breakWidth = lineWidth;
					noBreakPoint = false;
					breakBeforeCharacter = true;
				}
				// Space (32) or newline (10). A space ending a word records the last letter's
				// index as the break point. A newline emits the line at once.
				if (characterUtf32 == 32 || characterUtf32 == 10)
				{
					if (!inWhitespace)
					{
						breakIndex = index - 1;
						breakWidth = lineWidth;
						noBreakPoint = false;
						breakBeforeCharacter = false;
						words++;
					}
					inWhitespace = true;
					if (characterUtf32 == 10)
					{
						// The line ends at the last word end, not at the newline. The width gets
						// EndAdjust so the last glyph's full ink is counted.
						endAdjust = EndAdjust(lineStart, breakIndex);
						if (lineWidth + endAdjust > maxLineWidth)
						{
							maxLineWidth = lineWidth + endAdjust;
						}
						AddLineInfo(lineStart, breakIndex, words, lineWidth + endAdjust, lineHeight, lineTokenInfo);
						noBreakPoint = true;
						words = 0;
						wordWidth = 0f;
						breakIndex = 0;
						breakWidth = 0f;
						lineWidth = 0f;
						lineStart = index + 1;
						prevCharacter = 0;
						breakBeforeCharacter = false;
						firstOnLine = true;
						lineHeight = (font.FontInfo.lineHeight + midline) * calculatedScale;
						continue;
					}
				}
				else
				{
					if (inWhitespace)
					{
						wordWidth = 0f;
					}
					inWhitespace = false;
				}
				float characterWidth = 0f;
				// For a sprite token the width comes from the token's sprite size. The line grows
				// to the sprite height, and the height before the image is kept in case the wrap
				// falls before it.
				if (characterUtf32 == specialCharacterImage)
				{
					for (int i = 0; i < lineTokenInfo.Count; i++)
					{
						if (index == lineTokenInfo[i].TokenIndex + lineTokenInfo[i].TokenSkipLength - 1)
						{
							characterWidth = lineTokenInfo[i].Width;
							previousLineHeight = lineHeight;
							imageIndex = index;
							lineHeight = Mathf.Max(lineHeight, lineTokenInfo[i].Height);
							break;
						}
					}
				}
				else
				{
					characterWidth = font.CharacterWidth(characterUtf32, characterString, prevCharacter, this.fontStyle, this.fontStyle.font.DynamicFontSize, this.fontSpacing, firstOnLine) * calculatedScale;
				}
				firstOnLine = false;
				if (!inWhitespace)
				{
					wordWidth += characterWidth;
				}
				lineWidth += characterWidth;
				endAdjust = EndAdjust(lineStart, index);
				// Wrapping needs a break point on the current line; without one a long word
				// overruns rather than splitting.
				if (!singleLine && lineWidth + endAdjust > constraintWidth + 0.01f && !noBreakPoint)
				{
					lineWidth = breakWidth;
					endAdjust = EndAdjust(lineStart, breakIndex);
					if (lineWidth + endAdjust > maxLineWidth)
					{
						maxLineWidth = lineWidth + endAdjust;
					}
					// The image lies after the break, so the emitted line goes back to the height
					// it had before the image.
					if (imageIndex > breakIndex)
					{
						lineHeight = previousLineHeight;
					}
					AddLineInfo(lineStart, breakIndex, words, lineWidth + endAdjust, lineHeight, lineTokenInfo);
					// The loop's increment makes scanning resume at breakIndex + 2. After a word
					// break, the space at breakIndex + 1 is skipped and the new line starts after
					// it. After a before-character break, lineStart points back at that character.
					index = breakIndex + 1;
					noBreakPoint = true;
					words = 0;
					wordWidth = 0f;
					breakIndex = 0;
					breakWidth = 0f;
					lineWidth = (breakBeforeCharacter ? characterWidth : 0f);
					lineStart = ((!breakBeforeCharacter) ? (index + 1) : index);
					prevCharacter = 0;
					endAdjust = 0f;
					breakBeforeCharacter = false;
					firstOnLine = true;
					lineHeight = (font.FontInfo.lineHeight + midline) * calculatedScale;
				}
				else
				{
					prevCharacter = characterUtf32;
				}
			}
			if (lineWidth + endAdjust > maxLineWidth)
			{
				maxLineWidth = lineWidth + endAdjust;
			}
			// Single-line text is scaled directly by min(constraintWidth / width, constraintHeight
			// / height). Example: 200x40 into 100x50 under Down gives 0.5, so the line becomes
			// 100x20. An infinite dimension makes its ratio infinite, so the other ratio wins.
			if (scaleToFit != 0)
			{
				this.fitScale = 1f;
				if (singleLine)
				{
					bool shouldScale = false;
					lineWidth += endAdjust;
					endAdjust = 0f;
					if (constraintWidth != float.PositiveInfinity || constraintHeight != float.PositiveInfinity)
					{
						switch (scaleToFit)
						{
						case ScaleToFitType.Both:
							shouldScale = true;
							break;
						case ScaleToFitType.Down:
							if (lineWidth > constraintWidth || lineHeight > constraintHeight)
							{
								shouldScale = true;
							}
							break;
						case ScaleToFitType.Up:
							if (lineWidth < constraintWidth && lineHeight < constraintHeight)
							{
								shouldScale = true;
							}
							break;
						}
					}
					if (shouldScale)
					{
						float widthScale = constraintWidth / lineWidth;
						float heightScale = constraintHeight / lineHeight;
						if (widthScale < heightScale)
						{
							calculatedScale *= widthScale;
							this.fitScale = widthScale;
							lineWidth *= widthScale;
							lineHeight *= widthScale;
							maxLineWidth *= widthScale;
						}
						else
						{
							calculatedScale *= heightScale;
							this.fitScale = heightScale;
							lineWidth *= heightScale;
							lineHeight *= heightScale;
							maxLineWidth *= heightScale;
						}
					}
				}
				else if (fitScale == 1f && maxLineWidth > 0f)
				{
					bool shouldScale = false;
					if (constraintWidth != float.PositiveInfinity || constraintHeight != float.PositiveInfinity)
					{
						switch (scaleToFit)
						{
						case ScaleToFitType.Both:
							shouldScale = true;
							break;
						case ScaleToFitType.Down:
							if (maxLineWidth > constraintWidth)
							{
								shouldScale = true;
							}
							break;
						case ScaleToFitType.Up:
							if (maxLineWidth < constraintWidth)
							{
								shouldScale = true;
							}
							break;
						}
					}
					if (shouldScale)
					{
						float newFitScale = (this.fitScale = constraintWidth / maxLineWidth);
						// The recursive call emits its own lines, so this call returns without
						// adding a final line.
						UpdateLineInfo(constraintWidth, constraintHeight, newFitScale);
						return;
					}
				}
			}
			// After the loop index equals the text length, so the last line ends at length - 1.
			// The pending word is counted, giving empty text one line from 0 to -1 with one word.
			AddLineInfo(lineStart, index - 1, ++words, lineWidth + endAdjust, lineHeight, lineTokenInfo);
		}
	}

	/// <summary>
	/// With proportional spacing, extends the line by how far the glyph at endIndex draws past its
	/// advance: (w - advanceX + offsetX) * calculatedScale. Example: w 10, advance 8, offset 1 at
	/// scale 2 gives 6. An index out of range or another spacing mode gives 0.
	/// </summary>
	private float EndAdjust(int startIndex, int endIndex)
	{
		UIFont font = (fontStyle != null) ? fontStyle.font : null;
		float adjust = 0f;
		if (font != null && endIndex >= 0 && endIndex < convertedText.Length)
		{
			char character = convertedText[endIndex];
			UIFont.CharInformation charInfo;
			if (fontSpacing == UIFont.FontSpacing.Proportional && font.GetCharacterInformation(character, out charInfo))
			{
				adjust += (float)(charInfo.w - charInfo.advanceX + charInfo.offsetX) * calculatedScale;
			}
		}
		return adjust;
	}

	private void AddLineInfo(int _startIndex, int _endIndex, int _words, float _width, float _height, List<TextTokenInfo> lineTokenInfo)
	{
		UIFont font = (fontStyle != null) ? fontStyle.font : null;
		float minOffsetY = float.PositiveInfinity;
		if (font != null && _endIndex >= 0)
		{
			// The packed height is (largest h + offsetY - smallest offsetY + spacing) * scale.
			// Example: offsets from 2, lowest bottom 20 and spacing 0 at scale 1 give 18, and
			// yAdjust becomes -2.
			if (verticalPack)
			{
				float maxBottom = 0f;
				for (int i = _startIndex; i <= _endIndex; i++)
				{
					char character = convertedText[i];
					UIFont.CharInformation charInfo;
					if (font.GetCharacterInformation(character, out charInfo))
					{
						float offsetY = charInfo.offsetY;
						minOffsetY = Math.Min(minOffsetY, offsetY);
						maxBottom = Math.Max(maxBottom, (float)charInfo.h + offsetY);
					}
				}
				// When no glyph on the line is known to the font, the height passed in is kept and
				// no spacing is added.
				if (minOffsetY != float.PositiveInfinity)
				{
					_height = (maxBottom - minOffsetY + UIUtility.AdjustForDefinition(verticalPackSpacing)) * calculatedScale;
				}
			}
			else
			{
				// A line that is empty (endIndex below 0) keeps its height without spacing.
				_height += UIUtility.AdjustForDefinition(verticalPackSpacing) * calculatedScale;
			}
		}
		TextLineInfo item = new TextLineInfo
		{
			startIndex = _startIndex,
			endIndex = _endIndex,
			words = _words,
			width = _width,
			height = _height,
			yAdjust = ((minOffsetY != float.PositiveInfinity) ? (0f - minOffsetY) : 0f),
			tokenInfo = lineTokenInfo.ToArray()
		};
		lineInfo.Add(item);
		// Clearing after the snapshot ensures each token belongs to exactly one line.
		lineTokenInfo.Clear();
	}

	/// <summary>
	/// Left and Right orientations lay lines along the height, so the constraints are swapped going
	/// into layout and the result is swapped coming out. Callback mode reports zero because the
	/// decomposed panels carry the size.
	/// </summary>
	private Size CalculateRequiredSize(Size constraintSize, bool inArrange)
	{
		Size requiredSize = Size.Zero;
		if (textOrientation == TextOrientationType.Left || textOrientation == TextOrientationType.Right)
		{
			UpdateLineInfo(constraintSize.height, constraintSize.width, 1f);
		}
		else
		{
			UpdateLineInfo(constraintSize.width, constraintSize.height, 1f);
		}
		if (decomposeMethod != DecomposeMethodType.Callback)
		{
			for (int i = 0; i < lineInfo.Count; i++)
			{
				requiredSize.width = Math.Max(requiredSize.width, lineInfo[i].width);
				requiredSize.height += lineInfo[i].height;
			}
			if (textOrientation == TextOrientationType.Left || textOrientation == TextOrientationType.Right)
			{
				float width = requiredSize.width;
				requiredSize.width = requiredSize.height;
				requiredSize.height = width;
			}
		}
		return requiredSize;
	}

	/// <summary>
	/// Tokeniser shared by layout and mesh building. It returns the visible character at or after
	/// index and moves index past any tags. Multi-unit sequences come back whole, with index left
	/// on their last unit. Sprite tokens come back as specialCharacterImage, with index on the
	/// token's '&gt;'.
	/// </summary>
	private string GetCharacter(ref int index, out int characterUtf32, int endIndex)
	{
		string text = this.convertedText;
		int splitIndex = index;
		string multiCodePoint = UIFontManager.SplitMultiCodePointString(text, ref splitIndex, out characterUtf32, endIndex);
		if (multiCodePoint != null)
		{
			index = splitIndex;
			return multiCodePoint;
		}
		int character = text[index];
		while (character == '<')
		{
			// A '<' at the last position of the range is returned as a literal character.
			if (index >= endIndex)
			{
				break;
			}
			char tagCharacter = '\0';
			bool tagClosed = false;
			if (text[index + 1] == '#' || text[index + 1] == 65283)
			{
				for (int i = index + 2; i <= endIndex; i++)
				{
					if (text[i] != '>')
					{
						continue;
					}
					uint colourValue;
					// Hex digits between "<#" and '>'. Eight digits take alpha from the top byte;
					// any other count uses alpha 1. Example: "<#80FF0000>" pushes r 1, g 0, b 0, a
					// 128/255. Unparsable digits push nothing, but the tag is still consumed.
					if (uint.TryParse(text.Substring(index + 2, i - (index + 2)), NumberStyles.AllowHexSpecifier | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out colourValue))
					{
						colourValue = uint.Parse(text.Substring(index + 2, i - (index + 2)), NumberStyles.AllowHexSpecifier | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite);
						Color colour = default(Color);
						if (i - (index + 2) == 8)
						{
							colour.a = (float)((colourValue >> 24) & 0xFF) / 255f;
						}
						else
						{
							colour.a = 1f;
						}
						colour.r = (float)((colourValue >> 16) & 0xFF) / 255f;
						colour.g = (float)((colourValue >> 8) & 0xFF) / 255f;
						colour.b = (float)((colourValue >> 0) & 0xFF) / 255f;
						colourStack.Push(colour);
					}
					tagClosed = true;
					break;
				}
				// A tag with no closing '>' is drawn as a literal '<'.
				if (!tagClosed)
				{
					characterUtf32 = character;
					return new string((char)character, 1);
				}
			}
			else if (text[index + 1] == '/')
			{
				for (int j = index + 2; j <= endIndex; j++)
				{
					if (text[j] == '>')
					{
						// A close tag pops one colour if any is stacked, whatever text is inside
						// it.
						if (colourStack.Count > 0)
						{
							colourStack.Pop();
						}
						tagClosed = true;
						break;
					}
				}
				if (!tagClosed)
				{
					characterUtf32 = character;
					return new string((char)character, 1);
				}
			}
			else if (text[index + 1] == '?')
			{
				for (int k = index + 2; k <= endIndex; k++)
				{
					if (text[k] != '>')
					{
						continue;
					}
					int tokenStart = index;
					int tokenEnd = k;
					string token = text.Substring(tokenStart, tokenEnd - tokenStart + 1);
					string spriteName = token.Substring(2, token.Length - 3);
					int spriteIndex = -1;
					Size spriteSize = Size.Zero;
					float spriteScale = 1f;
					// "name:1.5" scales the sprite by 1.5. An empty suffix keeps 1, and a suffix
					// float.TryParse rejects makes the scale 0. A sprite no atlas contains gives a
					// token with a null atlas and zero size.
					string[] parts = spriteName.Split(':');
					if (parts.Length > 1)
					{
						if (parts[1].Length > 0)
						{
							float.TryParse(parts[1], out spriteScale);
						}
						spriteName = parts[0];
					}
					UIAtlas atlas = MonoSingletonAuto<ZALVATIA.UIManager>.Instance.FindAltlasContainingSprite(spriteName, out spriteIndex);
					if (atlas != null && spriteIndex != -1)
					{
						spriteSize = atlas.GetSizeInPixels(atlas.GetSpriteUVs(spriteIndex));
						spriteSize.width *= spriteScale;
						spriteSize.height *= spriteScale;
					}
					this.lineTokenInfo.Add(new TextTokenInfo(tokenStart, tokenEnd, token, atlas, spriteSize.width, spriteSize.height));
					tagClosed = true;
					tagCharacter = (char)specialCharacterImage;
					break;
				}
				if (!tagClosed)
				{
					characterUtf32 = character;
					return new string((char)character, 1);
				}
			}
			else
			{
				// A '<' followed by any other character is not a tag and is returned as itself.
				break;
			}
			index++;
			splitIndex = index;
			multiCodePoint = UIFontManager.SplitMultiCodePointString(text, ref splitIndex, out character, endIndex);
			if (multiCodePoint != null)
			{
				index = splitIndex;
				characterUtf32 = character;
			}
			// After a colour or close tag, index moves past '>' and the outer loop repeats if
			// another '<' follows, so consecutive tags collapse. If '>' is the last position,
			// index stays on it and the returned code is the tag character: zero for colour tags,
			// specialCharacterImage for tokens.
			for (int l = index; l <= endIndex; l++)
			{
				if (text[l] == '>')
				{
					if (l >= endIndex)
					{
						index = l;
						character = tagCharacter;
						break;
					}
					if (tagCharacter == '\0')
					{
						index = l + 1;
						splitIndex = index;
						multiCodePoint = UIFontManager.SplitMultiCodePointString(text, ref splitIndex, out character, endIndex);
						if (multiCodePoint != null)
						{
							index = splitIndex;
							characterUtf32 = character;
						}
						break;
					}
					index = l;
					character = tagCharacter;
					break;
				}
			}
		}
		if (multiCodePoint != null)
		{
			return multiCodePoint;
		}
		characterUtf32 = character;
		return new string((char)character, 1);
	}

	protected override Size MeasureOverride(Size constraintSize)
	{
		// Once a native grid exists, its copied text block carries the content, so this block
		// measures as zero.
		if (decomposedGrid != null)
		{
			return Size.Zero;
		}
		Size result = CalculateRequiredSize(constraintSize, false);
		// Callback decomposition needs the line breaks, so it runs right after layout. inDecompose
		// stops it running again while children are added.
		if (decomposeMethod == DecomposeMethodType.Callback && !inDecompose)
		{
			inDecompose = true;
			PopulateDecomposedStackPanel();
			inDecompose = false;
		}
		return result;
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		if (decomposedGrid != null)
		{
			return Size.Zero;
		}
		Size result = CalculateRequiredSize(arrangeSize, true);
		// Without decomposition, Stretch alignment takes the full arranged size, and both
		// dimensions are clamped to it.
		if (decomposeMethod == DecomposeMethodType.None || (decomposeMethod == DecomposeMethodType.Native && !decomposedGrid))
		{
			if (horizontalAlignment == HorizontalAlignmentType.Stretch)
			{
				result.width = arrangeSize.width;
			}
			if (verticalAlignment == VerticalAlignmentType.Stretch)
			{
				result.height = arrangeSize.height;
			}
			result.width = Math.Min(arrangeSize.width, result.width);
			result.height = Math.Min(arrangeSize.height, result.height);
		}
		if (decomposeMethod == DecomposeMethodType.Native)
		{
			// The native grid is created after the first arrange, so later measure and arrange
			// calls return zero.
			PopulateDecomposedGrid();
		}
		return result;
	}

	protected override void RenderOverride()
	{
		if (!ReadFlag(CoreFlags.RenderDirty))
		{
			return;
		}
		// Decomposed containers redraw along with this block when it is marked dirty.
		if ((bool)decomposedStackPanel)
		{
			decomposedStackPanel.InvalidateRender();
		}
		if ((bool)decomposedGrid)
		{
			decomposedGrid.InvalidateRender();
		}
	}

	private void OnMaterialChanged()
	{
		if ((bool)meshRenderer && (bool)meshRenderer.sharedMaterial)
		{
			// A batched material is swapped through the manager with a key recomputed from its
			// texture and outline flag, and the result may be a different shared material.
			if (UIMaterialManager.ShouldBatch(batchingGroup))
			{
				Texture texture = (sharedMaterial != null) ? sharedMaterial.mainTexture : null;
				int batchKey = ((texture != null) ? texture.GetInstanceID() : 0);
				batchKey = (batchKey + (materialOutline ? 1 : 0));
				sharedMaterial = MonoSingletonAuto<UIMaterialManager>.Instance.ModifySharedMaterial(sharedMaterial, batchingGroup, fontColour, this, batchKey);
				meshRenderer.sharedMaterial = sharedMaterial;
			}
			if (meshRenderer.sharedMaterial != null)
			{
				meshRenderer.sharedMaterial.color = fontColour;
				// OUTLINE_ON is removed and then added back only when materialOutline is set, so
				// toggling never duplicates or strands the keyword.
				List<string> keywords = new List<string>(meshRenderer.sharedMaterial.shaderKeywords);
				keywords.Remove("OUTLINE_ON");
				if (materialOutline)
				{
					keywords.AddUnique("OUTLINE_ON");
				}
				meshRenderer.sharedMaterial.shaderKeywords = keywords.ToArray();
			}
		}
		if ((bool)meshRenderer && meshRenderer.sharedMaterial != null)
		{
			if (meshRenderer.sharedMaterial.HasProperty("_Color"))
			{
				// Shader colour properties get half of each configured colour, all four channels.
				// Example: white (1,1,1,1) becomes (0.5,0.5,0.5,0.5).
				meshRenderer.sharedMaterial.SetColor("_Color", 0.5f * fontColour);
			}
			if (meshRenderer.sharedMaterial.HasProperty("_TintColor"))
			{
				meshRenderer.sharedMaterial.SetColor("_TintColor", 0.5f * fontColour);
			}
			if (meshRenderer.sharedMaterial.HasProperty("_OutlineColor"))
			{
				meshRenderer.sharedMaterial.SetColor("_OutlineColor", 0.5f * fontSecondaryColour);
			}
			if (meshRenderer.sharedMaterial.HasProperty("_ShadowColor"))
			{
				if (!meshRenderer.sharedMaterial.HasProperty("_OutlineColor"))
				{
					meshRenderer.sharedMaterial.SetColor("_ShadowColor", 0.5f * fontSecondaryColour);
				}
				else
				{
					meshRenderer.sharedMaterial.SetColor("_ShadowColor", 0.5f * fontTertiaryColour);
				}
			}
		}
	}

	/// <summary>
	/// Conversion must come first so the arrays are sized for the new convertedText. Decomposed
	/// children are destroyed so they are rebuilt from the new text.
	/// </summary>
	public void OnTextChanged()
	{
		ConvertTextRTL();
		AllocateTextArrays();
		DestroyDecomposedStackPanel();
		DestroyDecomposedGrid();
		InvalidateMeasure();
		InvalidateRender();
		InvalidateMesh();
	}

	/// <summary>
	/// The material is released only if the old group batched. Clearing sharedMaterial lets
	/// Initialise acquire one for the new group, and prevBatchingGroup is brought up to date last.
	/// </summary>
	private void OnBatchingGroupChanged(int prevBatchingGroup)
	{
		if (UIMaterialManager.ShouldBatch(this.prevBatchingGroup) && MonoSingletonAuto<UIMaterialManager>.ValidInstance())
		{
			MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(sharedMaterial, this);
		}
		sharedMaterial = null;
		Initialise();
		InvalidateRender();
		InvalidateMesh();
		this.prevBatchingGroup = batchingGroup;
	}

	/// <summary>
	/// Built only once. For several lines, a vertical panel is added to the parent with one
	/// horizontal panel per line. For a single line, the horizontal panel itself is the line.
	/// DontSave keeps the generated objects out of saved scenes.
	/// </summary>
	private void CreateDecomposedStackPanel(int lines)
	{
		if (decomposedStackPanel == null)
		{
			GameObject gameObject = new GameObject("StackPanel:" + base.name + " (Decomposed)");
			if (gameObject != null)
			{
				Helper.SetLayer(gameObject, base.gameObject.layer);
				gameObject.hideFlags |= HideFlags.DontSave;
				decomposedStackPanel = gameObject.AddComponent<UIStackPanel>();
			}
			if (lines > 1)
			{
				if (decomposedStackPanel != null)
				{
					decomposedStackPanel.Orientation = UIStackPanel.OrientationType.Vertical;
					decomposedStackPanel.HorizontalAlignment = HorizontalAlignment;
					decomposedStackPanel.VerticalAlignment = VerticalAlignment;
					parent.AddChild(decomposedStackPanel);
				}
				for (int i = 0; i < lines; i++)
				{
					gameObject = new GameObject("StackPanel:" + base.name + " (Line)");
					if (gameObject == null)
					{
						continue;
					}
					Helper.SetLayer(gameObject, base.gameObject.layer);
					gameObject.hideFlags |= HideFlags.DontSave;
					UIStackPanel linePanel = gameObject.AddComponent<UIStackPanel>();
					if (linePanel != null)
					{
						linePanel.Orientation = UIStackPanel.OrientationType.Horizontal;
						linePanel.HorizontalAlignment = HorizontalAlignment;
						linePanel.VerticalAlignment = VerticalAlignment;
						decomposedStackPanel.AddChild(linePanel);
					}
				}
			}
			else if (decomposedStackPanel != null)
			{
				decomposedStackPanel.Orientation = UIStackPanel.OrientationType.Horizontal;
				decomposedStackPanel.HorizontalAlignment = HorizontalAlignment;
				decomposedStackPanel.VerticalAlignment = VerticalAlignment;
				parent.AddChild(decomposedStackPanel);
			}
		}
	}

	/// <summary>
	/// Fills each line panel that is still empty, so repeated calls do not duplicate children. Text
	/// between tokens becomes child UITextBlocks copying this block's style, and each token becomes
	/// the element TokenHandler returns.
	/// </summary>
	private void PopulateDecomposedStackPanel()
	{
		CreateDecomposedStackPanel(lineInfo.Count);
		if (decomposedStackPanel == null)
		{
			return;
		}
		for (int i = 0; i < this.lineInfo.Count; i++)
		{
			UIStackPanel linePanel = null;
			if (this.lineInfo.Count == 1)
			{
				linePanel = decomposedStackPanel;
			}
			else if (i < decomposedStackPanel.Children.Length)
			{
				linePanel = (decomposedStackPanel.Children[i] as UIStackPanel);
			}
			if (!(linePanel != null) || linePanel.Children.Length != 0)
			{
				continue;
			}
			TextLineInfo textLineInfo = lineInfo[i];
			// The end is extended to cover the last token on the line, clamped to the text.
			// Example: "ab<?x>cd" at 0..7 with the token at 2 gives lineEnd 7.
			int segmentStart = Math.Min(textLineInfo.startIndex, convertedText.Length - 1);
			int segmentEnd = Math.Min(Math.Max(textLineInfo.startIndex, textLineInfo.endIndex), convertedText.Length - 1);
			if (textLineInfo.tokenInfo.Length > 0)
			{
				int lastToken = textLineInfo.tokenInfo.Length - 1;
				int tokenEnd = textLineInfo.tokenInfo[lastToken].TokenIndex + textLineInfo.tokenInfo[lastToken].TokenSkipLength;
				segmentEnd = Math.Min(Math.Max(segmentEnd, tokenEnd), convertedText.Length - 1);
			}
			int lineEnd = segmentEnd;
			// A line that resolves to index 0 only sets the panel height, with no children.
			if (segmentEnd == 0)
			{
				linePanel.Height = textLineInfo.height;
				continue;
			}
			for (int j = textLineInfo.startIndex; j <= lineEnd; j++)
			{
				bool tokenAtStart = false;
				bool tokenInMiddle = false;
				UIElement tokenElement = null;
				// A newline at a line's start marks a blank line, which keeps its height through
				// the panel height.
				if (convertedText[j] == '\r' || convertedText[j] == '\n')
				{
					if (j == textLineInfo.startIndex)
					{
						linePanel.Height = textLineInfo.height;
					}
					continue;
				}
				if (textLineInfo.tokenInfo.Length > 0)
				{
					int tokenPosition = Array.FindIndex(textLineInfo.tokenInfo, (TextTokenInfo x) => x.TokenIndex == j);
					if (tokenPosition != -1)
					{
						TextTokenInfo textTokenInfo = textLineInfo.tokenInfo[tokenPosition];
						if (textTokenInfo != null && tokenHandler != null)
						{
							tokenElement = tokenHandler(textTokenInfo.Token, textLineInfo.height);
							// Token at the segment start: skip it and start the next text run
							// after it. Token mid-segment: close the text run before it. Trace of
							// "ab<?x>cd": "ab" is emitted at j=2, j jumps to 5, and "cd" is
							// emitted on reaching 7.
							if (j == segmentStart)
							{
								tokenAtStart = true;
								j += textTokenInfo.TokenSkipLength;
								segmentStart = j;
							}
							else
							{
								tokenInMiddle = true;
								segmentEnd = j - 1;
								j = segmentEnd + textTokenInfo.TokenSkipLength;
							}
						}
					}
				}
				if (tokenInMiddle || (j >= lineEnd && !tokenAtStart))
				{
					GameObject gameObject = new GameObject("TextBlock");
					if (gameObject != null)
					{
						Helper.SetLayer(gameObject, base.gameObject.layer);
						gameObject.hideFlags |= HideFlags.DontSave;
						UITextBlock segmentBlock = gameObject.AddComponent<UITextBlock>();
						if (segmentBlock != null)
						{
							// segmentEnd below segmentStart means no token closed this run, so it
							// runs to the line's end.
							if (segmentEnd < segmentStart)
							{
								segmentEnd = lineEnd;
							}
							segmentBlock.HorizontalAlignment = HorizontalAlignment;
							segmentBlock.VerticalAlignment = VerticalAlignment;
							segmentBlock.MinWidth = MinWidth;
							segmentBlock.MaxWidth = MaxWidth;
							segmentBlock.MinHeight = MinHeight;
							segmentBlock.MaxHeight = MaxHeight;
							segmentBlock.TextHorizontalAlignment = TextHorizontalAlignment;
							segmentBlock.TextVerticalAlignment = TextVerticalAlignment;
							segmentBlock.TextOrientation = TextOrientation;
							segmentBlock.FontStyle = FontStyle;
							segmentBlock.FontColour = FontColour;
							segmentBlock.FontSecondaryColour = FontSecondaryColour;
							segmentBlock.FontTertiaryColour = FontTertiaryColour;
							segmentBlock.FontScale = FontScale;
							segmentBlock.FontSpacing = FontSpacing;
							segmentBlock.Text = convertedText.Substring(segmentStart, segmentEnd + 1 - segmentStart);
							linePanel.AddChild(segmentBlock);
						}
						else
						{
							UnityEngine.Object.Destroy(gameObject);
						}
					}
					if (tokenAtStart || tokenInMiddle)
					{
						segmentStart = j + 1;
					}
					else
					{
						segmentStart = segmentEnd + 1;
					}
				}
				// The token element is added after any text run emitted before it, which keeps
				// reading order within the line.
				if ((bool)tokenElement)
				{
					Helper.SetLayer(tokenElement.gameObject, base.gameObject.layer);
					tokenElement.gameObject.hideFlags |= HideFlags.DontSave;
					linePanel.AddChild(tokenElement);
				}
			}
		}
	}

	/// <summary>
	/// Removing the panel through its parent keeps the parent's child list consistent. Invalidating
	/// makes this block measure itself again.
	/// </summary>
	private void DestroyDecomposedStackPanel()
	{
		if (decomposedStackPanel != null)
		{
			UIElement parent = decomposedStackPanel.Parent;
			if (parent != null)
			{
				parent.DestroyChild(decomposedStackPanel);
			}
			else
			{
				UnityEngine.Object.Destroy(decomposedStackPanel);
			}
			InvalidateMeasure();
			InvalidateArrange();
			decomposedStackPanel = null;
		}
	}

	/// <summary>
	/// Requires the parent to be a UIPanel. The grid is inserted right after this block, or
	/// appended when this block is last or not found, and takes over its placement and alignment.
	/// </summary>
	private void CreateDecomposedGrid()
	{
		if (!(decomposedGrid == null))
		{
			return;
		}
		string gridName = "Grid:" + base.name + " (Decomposed)";
		// The copy made by PopulateDecomposedGrid has this block's name and sits inside the grid
		// named from it, so its own grid name matches its parent and it does not decompose again.
		if ((bool)parent && parent.name != gridName)
		{
			UIPanel parentPanel = parent as UIPanel;
			if (parentPanel == null)
			{
				DebugLog.Error("UITextBlock: Native Decomposition Requires TextBlock to be Under a Panel (UIGrid/UIStackPanel/etc)");
				return;
			}
			GameObject gameObject = new GameObject(gridName);
			if (gameObject != null)
			{
				Helper.SetLayer(gameObject, base.gameObject.layer);
				gameObject.hideFlags |= HideFlags.DontSave;
				decomposedGrid = gameObject.AddComponent<UIGrid>();
				if (decomposedGrid != null)
				{
					decomposedGrid.ZIndex = ZIndex;
					decomposedGrid.HorizontalAlignment = HorizontalAlignment;
					decomposedGrid.VerticalAlignment = VerticalAlignment;
					decomposedGrid.Row = Row;
					decomposedGrid.RowSpan = RowSpan;
					decomposedGrid.Column = Column;
					decomposedGrid.ColumnSpan = ColumnSpan;
					int childIndex = Array.FindIndex(parent.Children, 0, (UIElement x) => object.ReferenceEquals(x, this));
					if (childIndex == -1 || childIndex == parent.Children.Length - 1)
					{
						parentPanel.AddChild(decomposedGrid);
					}
					else
					{
						parentPanel.InsertChild(childIndex + 1, decomposedGrid);
					}
				}
			}
		}
	}

	/// <summary>
	/// On first fill, adds a full copy of this block to the grid, plus a UIImage per atlas-backed
	/// token, reusing any image already named "Image:" plus the token under the parent. Image sizes
	/// are divided by DefinitionScalar and multiplied by fitScale, and the images do not count
	/// toward measure.
	/// </summary>
	private void PopulateDecomposedGrid()
	{
		CreateDecomposedGrid();
		if (decomposedGrid != null && decomposedGrid.Children.Length == 0)
		{
			GameObject gameObject = new GameObject(base.name);
			if (gameObject != null)
			{
				Helper.SetLayer(gameObject, base.gameObject.layer);
				gameObject.hideFlags |= HideFlags.DontSave;
				UITextBlock gridTextBlock = gameObject.AddComponent<UITextBlock>();
				if (gridTextBlock != null)
				{
					gridTextBlock.HorizontalAlignment = HorizontalAlignment;
					gridTextBlock.VerticalAlignment = VerticalAlignment;
					gridTextBlock.MinWidth = MinWidth;
					gridTextBlock.MaxWidth = MaxWidth;
					gridTextBlock.MinHeight = MinHeight;
					gridTextBlock.MaxHeight = MaxHeight;
					gridTextBlock.Width = Width;
					gridTextBlock.Height = Height;
					gridTextBlock.Row = Row;
					gridTextBlock.RowSpan = RowSpan;
					gridTextBlock.Column = Column;
					gridTextBlock.ColumnSpan = ColumnSpan;
					gridTextBlock.Margin = Margin;
					gridTextBlock.RenderTransform.angle = RenderTransform.angle;
					gridTextBlock.RenderTransform.offset = RenderTransform.offset;
					gridTextBlock.RenderTransform.pivot = RenderTransform.pivot;
					gridTextBlock.RenderTransform.scale = RenderTransform.scale;
					gridTextBlock.RenderTransform.skew = RenderTransform.skew;
					gridTextBlock.SingleLine = SingleLine;
					gridTextBlock.ScaleToFit = ScaleToFit;
					gridTextBlock.TextHorizontalAlignment = TextHorizontalAlignment;
					gridTextBlock.TextVerticalAlignment = TextVerticalAlignment;
					gridTextBlock.TextOrientation = TextOrientation;
					gridTextBlock.FontStyle = FontStyle;
					gridTextBlock.FontColour = FontColour;
					gridTextBlock.FontSecondaryColour = FontSecondaryColour;
					gridTextBlock.FontTertiaryColour = FontTertiaryColour;
					gridTextBlock.FontScale = FontScale;
					gridTextBlock.FontSpacing = FontSpacing;
					gridTextBlock.VerticalPackSpacing = VerticalPackSpacing;
					gridTextBlock.Text = Text;
					gridTextBlock.DecomposeMethod = DecomposeMethod;
					gridTextBlock.BatchingGroup = BatchingGroup;
					decomposedGrid.AddChild(gridTextBlock);
					if (lineInfo != null)
					{
						for (int i = 0; i < lineInfo.Count; i++)
						{
							TextTokenInfo[] tokenInfo = lineInfo[i].tokenInfo;
							for (int j = 0; j < tokenInfo.Length; j++)
							{
								if (!(tokenInfo[j].Atlas != null))
								{
									continue;
								}
								UIImage image = Helper.FindInChildren<UIImage>(parent, "Image:" + tokenInfo[j].Token);
								if (image != null)
								{
									tokenInfo[j].Element = image;
									continue;
								}
								gameObject = new GameObject("Image:" + tokenInfo[j].Token);
								if ((bool)gameObject)
								{
									Helper.SetLayer(gameObject, base.gameObject.layer);
									gameObject.hideFlags |= HideFlags.DontSave;
									image = gameObject.AddComponent<UIImage>();
									if (image != null)
									{
										string[] tokenParts = tokenInfo[j].Token.Split(':');
										tokenInfo[j].Element = image;
										image.Width = tokenInfo[j].Width / ZALVATIA.UIManager.DefinitionScalar * fitScale;
										image.Height = tokenInfo[j].Height / ZALVATIA.UIManager.DefinitionScalar * fitScale;
										image.Type = UIImage.ImageType.Atlas;
										image.Atlas = tokenInfo[j].Atlas;
										image.AtlasSprite = tokenParts[0];
										image.Stretch = UIContent.Stretch.Uniform;
										image.StretchDirection = UIContent.StretchDirection.Both;
										image.HorizontalAlignment = HorizontalAlignmentType.Left;
										image.VerticalAlignment = VerticalAlignmentType.Top;
										image.ContributeToMeasure = false;
										decomposedGrid.AddChild(image);
									}
								}
							}
						}
					}
				}
			}
		}
		// Used by the copy inside the grid, which creates no grid of its own. It links its tokens
		// to the images already placed under its parent, so its BuildMesh can position them.
		if (decomposedGrid != null || lineInfo == null)
		{
			return;
		}
		for (int k = 0; k < lineInfo.Count; k++)
		{
			TextTokenInfo[] lineTokens = lineInfo[k].tokenInfo;
			for (int l = 0; l < lineTokens.Length; l++)
			{
				if (lineTokens[l].Atlas != null)
				{
					UIImage existingImage = Helper.FindInChildren<UIImage>(parent, "Image:" + lineTokens[l].Token);
					if (existingImage != null)
					{
						lineTokens[l].Element = existingImage;
					}
				}
			}
		}
	}

	private void DestroyDecomposedGrid()
	{
		if (decomposedGrid != null)
		{
			UIElement parent = decomposedGrid.Parent;
			if (parent != null)
			{
				parent.DestroyChild(decomposedGrid);
				// The parent's child relationships are refreshed after the grid is removed, before
				// this block is invalidated to measure itself again.
				parent.RefreshParentChildRelationships();
			}
			else
			{
				UnityEngine.Object.Destroy(decomposedGrid);
			}
			InvalidateMeasure();
			InvalidateArrange();
			decomposedGrid = null;
		}
	}

	protected override bool HasMesh()
	{
		return true;
	}

	protected override void BuildMesh(UIClipper.ClipStatus clipStatus)
	{
		bool decomposed = false;
		switch (decomposeMethod)
		{
		case DecomposeMethodType.None:
			decomposed = false;
			break;
		case DecomposeMethodType.Callback:
			decomposed = true;
			break;
		case DecomposeMethodType.Native:
			if (decomposedGrid != null)
			{
				decomposed = true;
			}
			break;
		}
		// A decomposed or hidden block frees its material and mesh but keeps its renderer and
		// filter.
		if (decomposed || !ReadFlag(CoreFlags.ActiveInHierarchy) || !GetIsVisibleInHierarchy())
		{
			if (sharedMaterial != null)
			{
				CleanUp(false);
			}
			return;
		}
		UIFont font = (fontStyle != null) ? fontStyle.font : null;
		if (font == null)
		{
			return;
		}
		// Fully clipped text keeps an empty mesh.
		if (clipStatus == UIClipper.ClipStatus.Total)
		{
			if ((bool)sharedMesh)
			{
				sharedMesh.Clear();
			}
			return;
		}
		float lineY = 0f;
		float totalHeight = 0f;
		int character = 0;
		int vertexIndex = 0;
		colourStack.Clear();
		// White base colour for text outside any colour tag. The material colour then tints it.
		colourStack.Push(Color.white);
		if (!sharedMaterial)
		{
			// Initialise must come before OnMaterialChanged, because it resets shader keywords
			// that OnMaterialChanged sets again.
			Initialise();
		}
		if (font.FontMaterial == null)
		{
			font.Init(ZALVATIA.UIManager.Definition, this.fontStyle);
		}
		OnMaterialChanged();
		for (int i = 0; i < lineInfo.Count; i++)
		{
			totalHeight += lineInfo[i].height;
		}
		if (vertices == null)
		{
			AllocateTextArrays();
			// Missing glyphs are requested before any glyph information is read below.
			if (font.Type == UIFont.FontType.Dynamic || font.Type == UIFont.FontType.System)
			{
				ProcessDynamicFontCharacters(convertedText);
			}
		}
		switch (textOrientation)
		{
		case TextOrientationType.Normal:
		{
			for (int lineIndex = 0; lineIndex < lineInfo.Count; lineIndex++)
			{
				int prevCharacter = 0;
				string prevCharacterString = null;
				TextLineInfo line = lineInfo[lineIndex];
				// The cursor starts at the top-left corner relative to the pivot. Example: pivot
				// (0.5, 0.5) on 200x100 starts at (-100, -50). Layout y grows downward here and is
				// negated when the mesh is written.
				Vector2 cursor = new Vector2(0f - renderTransform.pivot.x * _renderSize.width, 0f - renderTransform.pivot.y * _renderSize.height);
				float justifySpacing = 0f;
				float yOffset = 0f;
				switch (textHorizontalAlignment)
				{
				case TextHorizontalAlignmentType.Center:
					cursor.x += (_renderSize.width - line.width) / 2f;
					break;
				case TextHorizontalAlignmentType.CenterAsianLeft:
					if (!MonoSingletonAuto<LanguageManager>.Instance.GameIsAsianLanguage())
					{
						cursor.x += (_renderSize.width - line.width) / 2f;
					}
					break;
				case TextHorizontalAlignmentType.Right:
					cursor.x += _renderSize.width - line.width;
					break;
				case TextHorizontalAlignmentType.Justify:
					if (line.words > 1)
					{
						// Example: render width 200, line width 160 and 5 words add 10 after each
						// space.
						justifySpacing = (_renderSize.width - line.width) / (float)(line.words - 1);
					}
					break;
				}
				switch (textVerticalAlignment)
				{
				case TextVerticalAlignmentType.Top:
					cursor.y += lineY;
					break;
				case TextVerticalAlignmentType.Center:
					cursor.y += lineY + (_renderSize.height - totalHeight) / 2f;
					// In Native mode, glyphs are centred within lines made taller than the font's
					// line height, for example by sprites.
					if (decomposeMethod == DecomposeMethodType.Native)
					{
						yOffset = (line.height - font.FontInfo.lineHeight * calculatedScale) / 2f;
					}
					break;
				case TextVerticalAlignmentType.Bottom:
					cursor.y += lineY + (_renderSize.height - totalHeight);
					if (decomposeMethod == DecomposeMethodType.Native)
					{
						yOffset = line.height - font.FontInfo.lineHeight * calculatedScale;
					}
					break;
				}
				float midline = font.FontInfo.midlineAdjust + (float)(font.OutlineSize + font.DropShadowSize) * font.DynamicFontScaler;
				// Glyphs are shifted down by the scaled ascent plus the same midline amount used
				// for line height, so font offsets land inside the line.
				yOffset += (font.FontInfo.ascent + midline) * calculatedScale;
				if (verticalPack)
				{
					cursor.y += line.yAdjust;
				}
				for (int charIndex = line.startIndex; charIndex <= line.endIndex && charIndex < convertedText.Length; charIndex++)
				{
					string characterString = GetCharacter(ref charIndex, out character, line.endIndex);
					if (character == 0)
					{
						continue;
					}
					if (character == specialCharacterImage)
					{
						for (int tokenIndex = 0; tokenIndex < line.tokenInfo.Length; tokenIndex++)
						{
							if (charIndex != line.tokenInfo[tokenIndex].TokenIndex + line.tokenInfo[tokenIndex].TokenSkipLength - 1)
							{
								continue;
							}
							UIElement element = line.tokenInfo[tokenIndex].Element;
							if (element != null)
							{
								// The token's element is placed at the cursor, converted back to
								// pivot-relative definition units, and the cursor then advances by
								// the sprite width times fitScale.
								element.Offset = new Vector2((cursor.x + renderTransform.pivot.x * _renderSize.width) / ZALVATIA.UIManager.DefinitionScalar, (cursor.y + renderTransform.pivot.y * _renderSize.height) / ZALVATIA.UIManager.DefinitionScalar);
							}
							cursor.x += line.tokenInfo[tokenIndex].Width * fitScale;
							break;
						}
					}
					else
					{
						UIFont.CharInformation charInfo;
						if (font.GetCharacterInformation(character, out charInfo))
						{
							if (prevCharacter == 0)
							{
								// The first glyph on a line is pulled back by its offsetX, so its
								// ink starts at the aligned edge.
								cursor.x -= (float)charInfo.offsetX * calculatedScale;
							}
							else if (fontSpacing == UIFont.FontSpacing.Proportional || (fontSpacing == UIFont.FontSpacing.ForcedProportionalNumericOnly && !char.IsDigit(prevCharacterString, 0)))
							{
								int kerning;
								UIFont.CharInformation prevCharInfo;
								if (font.GetCharacterInformation(prevCharacter, out prevCharInfo) && prevCharInfo.kerningInfo != null && prevCharInfo.kerningInfo.TryGetValue(character, out kerning))
								{
									cursor.x += (float)kerning * calculatedScale;
								}
							}
							else if (fontSpacing == UIFont.FontSpacing.ForcedProportionalNumericOnly && char.IsDigit(characterString, 0))
							{
								// Digits in numeric-only mode sit centred in a maxNumericWidth
								// cell. Example: cell 12, glyph 8: shift 2 here, advance 10 below,
								// 12 in total.
								cursor.x += (font.FontInfo.maxNumericWidth - (float)charInfo.w) / 2f * calculatedScale;
							}
							if (!char.IsWhiteSpace((char)character))
							{
								this.vertices[vertexIndex].Set(cursor.x + (float)charInfo.offsetX * calculatedScale, cursor.y + yOffset + (float)charInfo.offsetY * calculatedScale, (float)charInfo.w * calculatedScale, (float)charInfo.h * calculatedScale);
								if (font.Type == UIFont.FontType.Dynamic || font.Type == UIFont.FontType.System)
								{
									// Dynamic and System glyphs store UVs from uvY + uvH with a
									// negative height, which turns the atlas rows over, and keep
									// the font's flipped flag. Bitmap fonts use w and h as UV
									// size.
									this.uvs[vertexIndex].Set((float)charInfo.uvX / font.FontInfo.scaleW, (float)(charInfo.uvY + charInfo.uvH) / font.FontInfo.scaleH, (float)charInfo.uvW / font.FontInfo.scaleW, (float)(-charInfo.uvH) / font.FontInfo.scaleH);
									this.flipped[vertexIndex] = charInfo.flipped;
								}
								else
								{
									this.uvs[vertexIndex].Set((float)charInfo.uvX / font.FontInfo.scaleW, (float)charInfo.uvY / font.FontInfo.scaleH, (float)charInfo.w / font.FontInfo.scaleW, (float)charInfo.h / font.FontInfo.scaleH);
									this.flipped[vertexIndex] = false;
								}
								if (colourStack.Count > 0)
								{
									this.colours[vertexIndex] = colourStack.Peek();
								}
								else
								{
									this.colours[vertexIndex] = Color.white;
								}
							}
							else
							{
								// Whitespace gets a zero quad, which draws nothing but still takes
								// its slot.
								this.vertices[vertexIndex] = Vector4.zero;
							}
							if (fontSpacing == UIFont.FontSpacing.ForcedProportional)
							{
								cursor.x += (float)font.FontInfo.maxCharacterWidth * calculatedScale;
							}
							else if (fontSpacing == UIFont.FontSpacing.ForcedProportionalNumericOnly && char.IsDigit(characterString, 0))
							{
								cursor.x += (font.FontInfo.maxNumericWidth - (font.FontInfo.maxNumericWidth - (float)charInfo.w) / 2f) * calculatedScale;
							}
							else
							{
								cursor.x += (float)charInfo.advanceX * calculatedScale;
							}
							if (character == 32)
							{
								cursor.x += justifySpacing;
							}
						}
					}
					prevCharacter = character;
					prevCharacterString = characterString;
					vertexIndex++;
				}
				lineY += line.height;
			}
			break;
		}
		case TextOrientationType.Right:
		{
			for (int lineIndex = 0; lineIndex < lineInfo.Count; lineIndex++)
			{
				int prevCharacter = 0;
				string prevCharacterString = null;
				TextLineInfo line = lineInfo[lineIndex];
				Vector2 cursor = new Vector2(0f - renderTransform.pivot.x * _renderSize.width, 0f - renderTransform.pivot.y * _renderSize.height);
				float justifySpacing = 0f;
				// Right: the first line hugs the right edge and later lines step left. Characters
				// advance along +y, so horizontal alignment works on the height.
				cursor.x += RenderSize.width;
				switch (textHorizontalAlignment)
				{
				case TextHorizontalAlignmentType.Center:
					cursor.y += (_renderSize.height - line.width) / 2f;
					break;
				case TextHorizontalAlignmentType.CenterAsianLeft:
					if (!MonoSingletonAuto<LanguageManager>.Instance.GameIsAsianLanguage())
					{
						cursor.y += (_renderSize.height - line.width) / 2f;
					}
					break;
				case TextHorizontalAlignmentType.Right:
					cursor.y += _renderSize.height - line.width;
					break;
				case TextHorizontalAlignmentType.Justify:
					if (line.words > 1)
					{
						justifySpacing = (_renderSize.height - line.width) / (float)(line.words - 1);
					}
					break;
				}
				switch (textVerticalAlignment)
				{
				case TextVerticalAlignmentType.Top:
					cursor.x -= lineY;
					break;
				case TextVerticalAlignmentType.Center:
					cursor.x -= lineY + (_renderSize.width - totalHeight) / 2f;
					break;
				case TextVerticalAlignmentType.Bottom:
					cursor.x -= lineY + (_renderSize.width - totalHeight);
					break;
				}
				if (verticalPack)
				{
					cursor.x -= line.yAdjust;
				}
				for (int charIndex = line.startIndex; charIndex <= line.endIndex && charIndex < convertedText.Length; charIndex++)
				{
					string characterString = GetCharacter(ref charIndex, out character, line.endIndex);
					if (character == 0)
					{
						continue;
					}
					UIFont.CharInformation charInfo;
					if (font.GetCharacterInformation(character, out charInfo))
					{
						if (prevCharacter == 0)
						{
							cursor.y -= (float)charInfo.offsetX * calculatedScale;
						}
						else if (fontSpacing == UIFont.FontSpacing.Proportional || (fontSpacing == UIFont.FontSpacing.ForcedProportionalNumericOnly && !char.IsDigit(prevCharacterString, 0)))
						{
							int kerning;
							UIFont.CharInformation prevCharInfo;
							if (font.GetCharacterInformation(prevCharacter, out prevCharInfo) && prevCharInfo.kerningInfo != null && prevCharInfo.kerningInfo.TryGetValue(character, out kerning))
							{
								cursor.y += (float)kerning * calculatedScale;
							}
						}
						else if (fontSpacing == UIFont.FontSpacing.ForcedProportionalNumericOnly && char.IsDigit(characterString, 0))
						{
							cursor.y += (font.FontInfo.maxNumericWidth - (float)charInfo.w) / 2f * calculatedScale;
						}
						if (!char.IsWhiteSpace((char)character))
						{
							// The quad is turned a quarter: the glyph's offsetY moves along -x and
							// its size becomes (-h, w).
							this.vertices[vertexIndex].Set(cursor.x - (float)charInfo.offsetY * calculatedScale, cursor.y + (float)charInfo.offsetX * calculatedScale, (float)(-charInfo.h) * calculatedScale, (float)charInfo.w * calculatedScale);
							if (font.Type == UIFont.FontType.Dynamic || font.Type == UIFont.FontType.System)
							{
								this.uvs[vertexIndex].Set((float)charInfo.uvX / font.FontInfo.scaleW, (float)(charInfo.uvY + charInfo.uvH) / font.FontInfo.scaleH, (float)charInfo.uvW / font.FontInfo.scaleW, (float)(-charInfo.uvH) / font.FontInfo.scaleH);
								this.flipped[vertexIndex] = charInfo.flipped;
							}
							else
							{
								this.uvs[vertexIndex].Set((float)charInfo.uvX / font.FontInfo.scaleW, (float)charInfo.uvY / font.FontInfo.scaleH, (float)charInfo.w / font.FontInfo.scaleW, (float)charInfo.h / font.FontInfo.scaleH);
								this.flipped[vertexIndex] = false;
							}
							if (colourStack.Count > 0)
							{
								this.colours[vertexIndex] = colourStack.Peek();
							}
							else
							{
								this.colours[vertexIndex] = Color.white;
							}
						}
						else
						{
							this.vertices[vertexIndex] = Vector4.zero;
						}
						if (fontSpacing == UIFont.FontSpacing.ForcedProportional)
						{
							cursor.y += (float)font.FontInfo.maxCharacterWidth * calculatedScale;
						}
						else if (fontSpacing == UIFont.FontSpacing.ForcedProportionalNumericOnly && char.IsDigit(characterString, 0))
						{
							cursor.y += (font.FontInfo.maxNumericWidth - (font.FontInfo.maxNumericWidth - (float)charInfo.w) / 2f) * calculatedScale;
						}
						else
						{
							cursor.y += (float)charInfo.advanceX * calculatedScale;
						}
						if (character == 32)
						{
							cursor.y += justifySpacing;
						}
					}
					prevCharacter = character;
					prevCharacterString = characterString;
					vertexIndex++;
				}
				lineY += line.height;
			}
			break;
		}
		case TextOrientationType.Left:
		{
			for (int lineIndex = 0; lineIndex < lineInfo.Count; lineIndex++)
			{
				int prevCharacter = 0;
				string prevCharacterString = null;
				TextLineInfo line = lineInfo[lineIndex];
				Vector2 cursor = new Vector2(0f - renderTransform.pivot.x * _renderSize.width, 0f - renderTransform.pivot.y * _renderSize.height);
				float justifySpacing = 0f;
				// Left: characters start at the bottom and advance along -y, while later lines
				// step right.
				cursor.y += _renderSize.height;
				switch (textHorizontalAlignment)
				{
				case TextHorizontalAlignmentType.Center:
					cursor.y -= (_renderSize.height - line.width) / 2f;
					break;
				case TextHorizontalAlignmentType.CenterAsianLeft:
					if (!MonoSingletonAuto<LanguageManager>.Instance.GameIsAsianLanguage())
					{
						cursor.y -= (_renderSize.height - line.width) / 2f;
					}
					break;
				case TextHorizontalAlignmentType.Right:
					cursor.y -= _renderSize.height - line.width;
					break;
				case TextHorizontalAlignmentType.Justify:
					if (line.words > 1)
					{
						justifySpacing = (_renderSize.height - line.width) / (float)(line.words - 1);
					}
					break;
				}
				switch (textVerticalAlignment)
				{
				case TextVerticalAlignmentType.Top:
					cursor.x += lineY;
					break;
				case TextVerticalAlignmentType.Center:
					cursor.x += lineY + (_renderSize.width - totalHeight) / 2f;
					break;
				case TextVerticalAlignmentType.Bottom:
					cursor.x += lineY + (_renderSize.width - totalHeight);
					break;
				}
				if (verticalPack)
				{
					cursor.x += line.yAdjust;
				}
				for (int charIndex = line.startIndex; charIndex <= line.endIndex && charIndex < convertedText.Length; charIndex++)
				{
					string characterString = GetCharacter(ref charIndex, out character, line.endIndex);
					if (character == 0)
					{
						continue;
					}
					UIFont.CharInformation charInfo;
					if (font.GetCharacterInformation(character, out charInfo))
					{
						if (prevCharacter == 0)
						{
							cursor.y += (float)charInfo.offsetX * calculatedScale;
						}
						else if (fontSpacing == UIFont.FontSpacing.Proportional || (fontSpacing == UIFont.FontSpacing.ForcedProportionalNumericOnly && !char.IsDigit(prevCharacterString, 0)))
						{
							int kerning;
							UIFont.CharInformation prevCharInfo;
							if (font.GetCharacterInformation(prevCharacter, out prevCharInfo) && prevCharInfo.kerningInfo != null && prevCharInfo.kerningInfo.TryGetValue(character, out kerning))
							{
								cursor.y -= (float)kerning * calculatedScale;
							}
						}
						else if (fontSpacing == UIFont.FontSpacing.ForcedProportionalNumericOnly && char.IsDigit(characterString, 0))
						{
							cursor.y -= (font.FontInfo.maxNumericWidth - (float)charInfo.w) / 2f * calculatedScale;
						}
						if (!char.IsWhiteSpace((char)character))
						{
							this.vertices[vertexIndex].Set(cursor.x + (float)charInfo.offsetY * calculatedScale, cursor.y - (float)charInfo.offsetX * calculatedScale, (float)charInfo.h * calculatedScale, (float)charInfo.w * calculatedScale);
							if (font.Type == UIFont.FontType.Dynamic || font.Type == UIFont.FontType.System)
							{
								this.uvs[vertexIndex].Set((float)charInfo.uvX / font.FontInfo.scaleW, (float)(charInfo.uvY + charInfo.uvH) / font.FontInfo.scaleH, (float)charInfo.uvW / font.FontInfo.scaleW, (float)(-charInfo.uvH) / font.FontInfo.scaleH);
								this.flipped[vertexIndex] = charInfo.flipped;
							}
							else
							{
								this.uvs[vertexIndex].Set((float)charInfo.uvX / font.FontInfo.scaleW, (float)charInfo.uvY / font.FontInfo.scaleH, (float)charInfo.w / font.FontInfo.scaleW, (float)charInfo.h / font.FontInfo.scaleH);
								this.flipped[vertexIndex] = false;
							}
							if (colourStack.Count > 0)
							{
								this.colours[vertexIndex] = colourStack.Peek();
							}
							else
							{
								this.colours[vertexIndex] = Color.white;
							}
						}
						else
						{
							this.vertices[vertexIndex] = Vector4.zero;
						}
						if (fontSpacing == UIFont.FontSpacing.ForcedProportional)
						{
							cursor.y -= (float)font.FontInfo.maxCharacterWidth * calculatedScale;
						}
						else if (fontSpacing == UIFont.FontSpacing.ForcedProportionalNumericOnly && char.IsDigit(characterString, 0))
						{
							cursor.y -= (font.FontInfo.maxNumericWidth - (font.FontInfo.maxNumericWidth - (float)charInfo.w) / 2f) * calculatedScale;
						}
						else
						{
							cursor.y -= (float)charInfo.advanceX * calculatedScale;
						}
						if (character == 32)
						{
							cursor.y -= justifySpacing;
						}
					}
					prevCharacter = character;
					prevCharacterString = characterString;
					vertexIndex++;
				}
				lineY += line.height;
			}
			break;
		}
		case TextOrientationType.UpsideDown:
		{
			for (int lineIndex = 0; lineIndex < lineInfo.Count; lineIndex++)
			{
				int prevCharacter = 0;
				string prevCharacterString = null;
				TextLineInfo line = lineInfo[lineIndex];
				Vector2 cursor = new Vector2(0f - renderTransform.pivot.x * _renderSize.width, 0f - renderTransform.pivot.y * _renderSize.height);
				float justifySpacing = 0f;
				// UpsideDown: each line starts at the right and bottom of the render area.
				// Characters advance along -x and later lines step up.
				cursor.y += RenderSize.height - line.height;
				cursor.x += RenderSize.width;
				switch (textHorizontalAlignment)
				{
				case TextHorizontalAlignmentType.Center:
					cursor.x -= (_renderSize.width - line.width) / 2f;
					break;
				case TextHorizontalAlignmentType.CenterAsianLeft:
					if (!MonoSingletonAuto<LanguageManager>.Instance.GameIsAsianLanguage())
					{
						cursor.x -= (_renderSize.width - line.width) / 2f;
					}
					break;
				case TextHorizontalAlignmentType.Right:
					cursor.x -= _renderSize.width - line.width;
					break;
				case TextHorizontalAlignmentType.Justify:
					if (line.words > 1)
					{
						justifySpacing = (_renderSize.width - line.width) / (float)(line.words - 1);
					}
					break;
				}
				switch (textVerticalAlignment)
				{
				case TextVerticalAlignmentType.Top:
					cursor.y -= lineY;
					break;
				case TextVerticalAlignmentType.Center:
					cursor.y -= lineY + (_renderSize.height - totalHeight) / 2f;
					break;
				case TextVerticalAlignmentType.Bottom:
					cursor.y -= lineY + (_renderSize.height - totalHeight);
					break;
				}
				if (verticalPack)
				{
					cursor.y += line.yAdjust;
				}
				for (int charIndex = line.startIndex; charIndex <= line.endIndex && charIndex < convertedText.Length; charIndex++)
				{
					string characterString = GetCharacter(ref charIndex, out character, line.endIndex);
					if (character == 0)
					{
						continue;
					}
					UIFont.CharInformation charInfo;
					if (font.GetCharacterInformation(character, out charInfo))
					{
						if (prevCharacter == 0)
						{
							cursor.x += (float)charInfo.offsetX * calculatedScale;
						}
						else if (fontSpacing == UIFont.FontSpacing.Proportional || (fontSpacing == UIFont.FontSpacing.ForcedProportionalNumericOnly && !char.IsDigit(prevCharacterString, 0)))
						{
							int kerning;
							UIFont.CharInformation prevCharInfo;
							if (font.GetCharacterInformation(prevCharacter, out prevCharInfo) && prevCharInfo.kerningInfo != null && prevCharInfo.kerningInfo.TryGetValue(character, out kerning))
							{
								cursor.x -= (float)kerning * calculatedScale;
							}
						}
						else if (fontSpacing == UIFont.FontSpacing.ForcedProportionalNumericOnly && char.IsDigit(characterString, 0))
						{
							cursor.x -= (font.FontInfo.maxNumericWidth - (float)charInfo.w) / 2f * calculatedScale;
						}
						if (!char.IsWhiteSpace((char)character))
						{
							// Both size components are negative, so the glyph is mirrored on both
							// axes, which is a half turn.
							this.vertices[vertexIndex].Set(cursor.x - (float)charInfo.offsetX * calculatedScale, cursor.y + line.height - (float)charInfo.offsetY * calculatedScale, (float)(-charInfo.w) * calculatedScale, (float)(-charInfo.h) * calculatedScale);
							if (font.Type == UIFont.FontType.Dynamic || font.Type == UIFont.FontType.System)
							{
								this.uvs[vertexIndex].Set((float)charInfo.uvX / font.FontInfo.scaleW, (float)(charInfo.uvY + charInfo.uvH) / font.FontInfo.scaleH, (float)charInfo.uvW / font.FontInfo.scaleW, (float)(-charInfo.uvH) / font.FontInfo.scaleH);
								this.flipped[vertexIndex] = charInfo.flipped;
							}
							else
							{
								this.uvs[vertexIndex].Set((float)charInfo.uvX / font.FontInfo.scaleW, (float)charInfo.uvY / font.FontInfo.scaleH, (float)charInfo.w / font.FontInfo.scaleW, (float)charInfo.h / font.FontInfo.scaleH);
								this.flipped[vertexIndex] = false;
							}
							if (colourStack.Count > 0)
							{
								this.colours[vertexIndex] = colourStack.Peek();
							}
							else
							{
								this.colours[vertexIndex] = Color.white;
							}
						}
						else
						{
							this.vertices[vertexIndex] = Vector4.zero;
						}
						if (fontSpacing == UIFont.FontSpacing.ForcedProportional)
						{
							cursor.x -= (float)font.FontInfo.maxCharacterWidth * calculatedScale;
						}
						else if (fontSpacing == UIFont.FontSpacing.ForcedProportionalNumericOnly && char.IsDigit(characterString, 0))
						{
							cursor.x -= (font.FontInfo.maxNumericWidth - (font.FontInfo.maxNumericWidth - (float)charInfo.w) / 2f) * calculatedScale;
						}
						else
						{
							cursor.x -= (float)charInfo.advanceX * calculatedScale;
						}
						if (character == 32)
						{
							cursor.x -= justifySpacing;
						}
					}
					prevCharacter = character;
					prevCharacterString = characterString;
					vertexIndex++;
				}
				lineY += line.height;
			}
			break;
		}
		}
		// Slots past the last character are zeroed, so glyphs left from a longer earlier text draw
		// nothing.
		while (vertexIndex < vertices.Length)
		{
			vertices[vertexIndex++].Set(0f, 0f, 0f, 0f);
		}
		if ((bool)sharedMesh)
		{
			sharedMesh.Clear();
		}
		if (clipStatus == UIClipper.ClipStatus.Partial)
		{
			// The clip polygon is converted into this block's local space. Each quad's corners and
			// UVs are laid out for the orientation and clipped, and any surviving polygon is
			// appended.
			Vector2[] srcPoints = UIClipper.ConvertClipPolygonToClipSpace(this, UIClipper.GetClipPolygon());
			Vector2[] quadPoints = new Vector2[4];
			Vector2[] quadUVs = new Vector2[4];
			Vector3[] dstPoints = null;
			Vector2[] dstUV = null;
			int[] dstTri = null;
			List<Vector3> clippedVertices = new List<Vector3>(vertices.Length * 6);
			List<Vector2> clippedUVs = new List<Vector2>(vertices.Length * 6);
			List<Color> clippedColours = new List<Color>(vertices.Length * 6);
			List<int> clippedTriangles = new List<int>(vertices.Length * 9);
			for (int i = 0; i < vertices.Length; i++)
			{
				switch (textOrientation)
				{
				case TextOrientationType.Normal:
					quadPoints[0].Set(vertices[i].x, vertices[i].y);
					quadPoints[1].Set(vertices[i].x + vertices[i].z, vertices[i].y);
					quadPoints[2].Set(vertices[i].x + vertices[i].z, vertices[i].y + vertices[i].w);
					quadPoints[3].Set(vertices[i].x, vertices[i].y + vertices[i].w);
					if (flipped[i])
					{
						quadUVs[2].Set(uvs[i].x, uvs[i].y);
						quadUVs[1].Set(uvs[i].x + uvs[i].z, uvs[i].y);
						quadUVs[0].Set(uvs[i].x + uvs[i].z, uvs[i].y + uvs[i].w);
						quadUVs[3].Set(uvs[i].x, uvs[i].y + uvs[i].w);
					}
					else
					{
						quadUVs[0].Set(uvs[i].x, uvs[i].y);
						quadUVs[1].Set(uvs[i].x + uvs[i].z, uvs[i].y);
						quadUVs[2].Set(uvs[i].x + uvs[i].z, uvs[i].y + uvs[i].w);
						quadUVs[3].Set(uvs[i].x, uvs[i].y + uvs[i].w);
					}
					UIClipper.ClipVertices(quadPoints, quadUVs, srcPoints, out dstPoints, out dstUV, out dstTri, false, flipped[i]);
					break;
				case TextOrientationType.Left:
					quadPoints[0].Set(vertices[i].x, vertices[i].y);
					quadPoints[1].Set(vertices[i].x, vertices[i].y - vertices[i].w);
					quadPoints[2].Set(vertices[i].x + vertices[i].z, vertices[i].y - vertices[i].w);
					quadPoints[3].Set(vertices[i].x + vertices[i].z, vertices[i].y);
					if (flipped[i])
					{
						quadUVs[2].Set(uvs[i].x, uvs[i].y);
						quadUVs[1].Set(uvs[i].x + uvs[i].z, uvs[i].y);
						quadUVs[0].Set(uvs[i].x + uvs[i].z, uvs[i].y + uvs[i].w);
						quadUVs[3].Set(uvs[i].x, uvs[i].y + uvs[i].w);
					}
					else
					{
						quadUVs[0].Set(uvs[i].x, uvs[i].y);
						quadUVs[1].Set(uvs[i].x + uvs[i].z, uvs[i].y);
						quadUVs[2].Set(uvs[i].x + uvs[i].z, uvs[i].y + uvs[i].w);
						quadUVs[3].Set(uvs[i].x, uvs[i].y + uvs[i].w);
					}
					UIClipper.ClipVertices(quadPoints, quadUVs, srcPoints, out dstPoints, out dstUV, out dstTri, true, flipped[i]);
					break;
				case TextOrientationType.Right:
					quadPoints[0].Set(vertices[i].x, vertices[i].y);
					quadPoints[1].Set(vertices[i].x, vertices[i].y + vertices[i].w);
					quadPoints[2].Set(vertices[i].x + vertices[i].z, vertices[i].y + vertices[i].w);
					quadPoints[3].Set(vertices[i].x + vertices[i].z, vertices[i].y);
					if (flipped[i])
					{
						quadUVs[2].Set(uvs[i].x, uvs[i].y);
						quadUVs[1].Set(uvs[i].x + uvs[i].z, uvs[i].y);
						quadUVs[0].Set(uvs[i].x + uvs[i].z, uvs[i].y + uvs[i].w);
						quadUVs[3].Set(uvs[i].x, uvs[i].y + uvs[i].w);
					}
					else
					{
						quadUVs[0].Set(uvs[i].x, uvs[i].y);
						quadUVs[1].Set(uvs[i].x + uvs[i].z, uvs[i].y);
						quadUVs[2].Set(uvs[i].x + uvs[i].z, uvs[i].y + uvs[i].w);
						quadUVs[3].Set(uvs[i].x, uvs[i].y + uvs[i].w);
					}
					UIClipper.ClipVertices(quadPoints, quadUVs, srcPoints, out dstPoints, out dstUV, out dstTri, true, flipped[i]);
					break;
				case TextOrientationType.UpsideDown:
					quadPoints[0].Set(vertices[i].x, vertices[i].y);
					quadPoints[1].Set(vertices[i].x + vertices[i].z, vertices[i].y);
					quadPoints[2].Set(vertices[i].x + vertices[i].z, vertices[i].y + vertices[i].w);
					quadPoints[3].Set(vertices[i].x, vertices[i].y + vertices[i].w);
					if (flipped[i])
					{
						quadUVs[2].Set(uvs[i].x, uvs[i].y);
						quadUVs[1].Set(uvs[i].x + uvs[i].z, uvs[i].y);
						quadUVs[0].Set(uvs[i].x + uvs[i].z, uvs[i].y + uvs[i].w);
						quadUVs[3].Set(uvs[i].x, uvs[i].y + uvs[i].w);
					}
					else
					{
						quadUVs[0].Set(uvs[i].x, uvs[i].y);
						quadUVs[1].Set(uvs[i].x + uvs[i].z, uvs[i].y);
						quadUVs[2].Set(uvs[i].x + uvs[i].z, uvs[i].y + uvs[i].w);
						quadUVs[3].Set(uvs[i].x, uvs[i].y + uvs[i].w);
					}
					UIClipper.ClipVertices(quadPoints, quadUVs, srcPoints, out dstPoints, out dstUV, out dstTri, false, flipped[i]);
					break;
				}
				if (dstPoints == null)
				{
					continue;
				}
				for (int triangle = 0; triangle < dstTri.Length; triangle++)
				{
					// Triangle indices from the clipper are local to that quad, so they are offset
					// by the vertices already gathered.
					clippedTriangles.Add(dstTri[triangle] + clippedVertices.Count);
				}
				clippedVertices.AddRange(dstPoints);
				clippedUVs.AddRange(dstUV);
				for (int point = 0; point < dstPoints.Length; point++)
				{
					clippedColours.Add(colours[i]);
				}
			}
			if (renderTransform.skew != Vector2.zero)
			{
				SkewVertices(renderTransform.skew, clippedVertices);
			}
			sharedMesh.SetVertices(clippedVertices);
			sharedMesh.SetUVs(0, clippedUVs);
			sharedMesh.SetColors(clippedColours);
			sharedMesh.SetTriangles(clippedTriangles, 0);
		}
		else
		{
			// Only the unclipped status (enum value 0) continues to the full build. Any other
			// status leaves the mesh cleared.
			if (clipStatus != 0)
			{
				return;
			}
			if (meshVertices == null || meshVertices.Length != vertices.Length * 4)
			{
				meshVertices = new Vector3[vertices.Length * 4];
				meshUVs = new Vector2[vertices.Length * 4];
				meshColours = new Color[vertices.Length * 4];
				meshTriangles = new int[vertices.Length * 6];
			}
			for (int i = 0; i < vertices.Length; i++)
			{
				int vertexOffset = i * 4;
				int triangleOffset = i * 6;
				Vector4 quad = vertices[i];
				Vector4 quadUV = uvs[i];
				switch (textOrientation)
				{
				case TextOrientationType.Normal:
					// Layout y is negated for the mesh, and v becomes 1 - v, so text reads top to
					// bottom. Flipped glyphs swap UV corners 0 and 2.
					meshVertices[vertexOffset].Set(quad[0], 0f - quad[1], 0f);
					meshVertices[vertexOffset + 1].Set(quad[0] + quad[2], 0f - quad[1], 0f);
					meshVertices[vertexOffset + 2].Set(quad[0] + quad[2], 0f - (quad[1] + quad[3]), 0f);
					meshVertices[vertexOffset + 3].Set(quad[0], 0f - (quad[1] + quad[3]), 0f);
					if (flipped[i])
					{
						meshUVs[vertexOffset + 2].Set(quadUV[0], 1f - quadUV[1]);
						meshUVs[vertexOffset + 1].Set(quadUV[0] + quadUV[2], 1f - quadUV[1]);
						meshUVs[vertexOffset].Set(quadUV[0] + quadUV[2], 1f - (quadUV[1] + quadUV[3]));
						meshUVs[vertexOffset + 3].Set(quadUV[0], 1f - (quadUV[1] + quadUV[3]));
					}
					else
					{
						meshUVs[vertexOffset].Set(quadUV[0], 1f - quadUV[1]);
						meshUVs[vertexOffset + 1].Set(quadUV[0] + quadUV[2], 1f - quadUV[1]);
						meshUVs[vertexOffset + 2].Set(quadUV[0] + quadUV[2], 1f - (quadUV[1] + quadUV[3]));
						meshUVs[vertexOffset + 3].Set(quadUV[0], 1f - (quadUV[1] + quadUV[3]));
					}
					break;
				case TextOrientationType.Left:
					meshVertices[vertexOffset].Set(quad[0], 0f - (quad[1] - quad[3]), 0f);
					meshVertices[vertexOffset + 1].Set(quad[0] + quad[2], 0f - (quad[1] - quad[3]), 0f);
					meshVertices[vertexOffset + 2].Set(quad[0] + quad[2], 0f - quad[1], 0f);
					meshVertices[vertexOffset + 3].Set(quad[0], 0f - quad[1], 0f);
					if (flipped[i])
					{
						meshUVs[vertexOffset + 2].Set(quadUV[0] + quadUV[2], 1f - quadUV[1]);
						meshUVs[vertexOffset + 1].Set(quadUV[0] + quadUV[2], 1f - (quadUV[1] + quadUV[3]));
						meshUVs[vertexOffset].Set(quadUV[0], 1f - (quadUV[1] + quadUV[3]));
						meshUVs[vertexOffset + 3].Set(quadUV[0], 1f - quadUV[1]);
					}
					else
					{
						meshUVs[vertexOffset].Set(quadUV[0] + quadUV[2], 1f - quadUV[1]);
						meshUVs[vertexOffset + 1].Set(quadUV[0] + quadUV[2], 1f - (quadUV[1] + quadUV[3]));
						meshUVs[vertexOffset + 2].Set(quadUV[0], 1f - (quadUV[1] + quadUV[3]));
						meshUVs[vertexOffset + 3].Set(quadUV[0], 1f - quadUV[1]);
					}
					break;
				case TextOrientationType.Right:
					meshVertices[vertexOffset].Set(quad[0], 0f - quad[1], 0f);
					meshVertices[vertexOffset + 1].Set(quad[0], 0f - (quad[1] + quad[3]), 0f);
					meshVertices[vertexOffset + 2].Set(quad[0] + quad[2], 0f - (quad[1] + quad[3]), 0f);
					meshVertices[vertexOffset + 3].Set(quad[0] + quad[2], 0f - quad[1], 0f);
					if (flipped[i])
					{
						meshUVs[vertexOffset + 2].Set(quadUV[0], 1f - quadUV[1]);
						meshUVs[vertexOffset + 1].Set(quadUV[0] + quadUV[2], 1f - quadUV[1]);
						meshUVs[vertexOffset].Set(quadUV[0] + quadUV[2], 1f - (quadUV[1] + quadUV[3]));
						meshUVs[vertexOffset + 3].Set(quadUV[0], 1f - (quadUV[1] + quadUV[3]));
					}
					else
					{
						meshUVs[vertexOffset].Set(quadUV[0], 1f - quadUV[1]);
						meshUVs[vertexOffset + 1].Set(quadUV[0] + quadUV[2], 1f - quadUV[1]);
						meshUVs[vertexOffset + 2].Set(quadUV[0] + quadUV[2], 1f - (quadUV[1] + quadUV[3]));
						meshUVs[vertexOffset + 3].Set(quadUV[0], 1f - (quadUV[1] + quadUV[3]));
					}
					break;
				case TextOrientationType.UpsideDown:
					meshVertices[vertexOffset].Set(quad[0], 0f - quad[1], 0f);
					meshVertices[vertexOffset + 1].Set(quad[0] + quad[2], 0f - quad[1], 0f);
					meshVertices[vertexOffset + 2].Set(quad[0] + quad[2], 0f - (quad[1] + quad[3]), 0f);
					meshVertices[vertexOffset + 3].Set(quad[0], 0f - (quad[1] + quad[3]), 0f);
					if (flipped[i])
					{
						meshUVs[vertexOffset + 2].Set(quadUV[0], 1f - quadUV[1]);
						meshUVs[vertexOffset + 1].Set(quadUV[0] + quadUV[2], 1f - quadUV[1]);
						meshUVs[vertexOffset].Set(quadUV[0] + quadUV[2], 1f - (quadUV[1] + quadUV[3]));
						meshUVs[vertexOffset + 3].Set(quadUV[0], 1f - (quadUV[1] + quadUV[3]));
					}
					else
					{
						meshUVs[vertexOffset].Set(quadUV[0], 1f - quadUV[1]);
						meshUVs[vertexOffset + 1].Set(quadUV[0] + quadUV[2], 1f - quadUV[1]);
						meshUVs[vertexOffset + 2].Set(quadUV[0] + quadUV[2], 1f - (quadUV[1] + quadUV[3]));
						meshUVs[vertexOffset + 3].Set(quadUV[0], 1f - (quadUV[1] + quadUV[3]));
					}
					break;
				}
				meshColours[vertexOffset] = colours[i];
				meshColours[vertexOffset + 1] = colours[i];
				meshColours[vertexOffset + 2] = colours[i];
				meshColours[vertexOffset + 3] = colours[i];
				// Two triangles per quad, (0,1,2) and (2,3,0). Zeroed slots produce degenerate
				// triangles.
				meshTriangles[triangleOffset] = vertexOffset;
				meshTriangles[triangleOffset + 1] = vertexOffset + 1;
				meshTriangles[triangleOffset + 2] = vertexOffset + 2;
				meshTriangles[triangleOffset + 3] = vertexOffset + 2;
				meshTriangles[triangleOffset + 4] = vertexOffset + 3;
				meshTriangles[triangleOffset + 5] = vertexOffset;
			}
			// Skew is applied to the finished vertex positions.
			if (renderTransform.skew != Vector2.zero)
			{
				SkewVertices(renderTransform.skew, meshVertices);
			}
			sharedMesh.vertices = meshVertices;
			sharedMesh.uv = meshUVs;
			sharedMesh.triangles = meshTriangles;
			sharedMesh.colors = meshColours;
		}
	}

	/// <summary>
	/// Only these three game language names enable break points between characters. Other languages
	/// break at spaces only.
	/// </summary>
	private bool HasSpecialCaseForLineBreaks()
	{
		string gameLanguage = MonoSingletonAuto<LanguageManager>.Instance.GameLanguage;
		switch (gameLanguage)
		{
		default:
			return false;
		case "Japanese":
		case "Chinese Simplified":
		case "Chinese Traditional":
			return true;
		}
	}

	/// <summary>
	/// A language without rules allows a break anywhere. The call is reached only when
	/// HasSpecialCaseForLineBreaks is true.
	/// </summary>
	private bool CanLineBreak(int character, int prevCharacter)
	{
		string gameLanguage = MonoSingletonAuto<LanguageManager>.Instance.GameLanguage;
		switch (gameLanguage)
		{
		default:
			return true;
		case "Japanese":
			return CanLineBreak_Japanese(character, prevCharacter);
		case "Chinese Simplified":
			return CanLineBreak_SimplifiedChinese(character, prevCharacter);
		case "Chinese Traditional":
			return CanLineBreak_TraditionalChinese(character, prevCharacter);
		}
	}

	/// <summary>
	/// No break between two characters that are both in 97-122 or 65-90 (ASCII letters). Otherwise
	/// the break is refused if the previous character is in the first table or the current one is
	/// in the second.
	/// </summary>
	private bool CanLineBreak_Japanese(int character, int prevCharacter)
	{
		bool result = true;
		if (((character >= 97 && character <= 122) || (character >= 65 && character <= 90)) && ((prevCharacter >= 97 && prevCharacter <= 122) || (prevCharacter >= 65 && prevCharacter <= 90)))
		{
			return false;
		}
		switch (prevCharacter)
		{
		case 33125:
		case 33127:
		case 33129:
		case 33131:
		case 33133:
		case 33135:
		case 33137:
		case 33139:
		case 33141:
		case 33143:
		case 33145:
		case 33167:
		case 33168:
		case 33170:
		case 91:
		case 92:
		case 36:
		case 40:
		case 123:
		case 162:
			result = false;
			break;
		}
		if (result)
		{
			switch (character)
			{
			case 33089:
			case 33090:
			case 33091:
			case 33092:
			case 33093:
			case 33094:
			case 33095:
			case 33096:
			case 33097:
			case 33098:
			case 33099:
			case 33106:
			case 33107:
			case 33108:
			case 33109:
			case 33112:
			case 33115:
			case 161:
			case 163:
			case 164:
			case 165:
			case 167:
			case 168:
			case 169:
			case 170:
			case 171:
			case 172:
			case 173:
			case 174:
			case 175:
			case 176:
			case 33126:
			case 33128:
			case 33130:
			case 33132:
			case 33134:
			case 33136:
			case 33138:
			case 33140:
			case 33142:
			case 33144:
			case 33146:
			case 33163:
			case 33164:
			case 33165:
			case 33166:
			case 33169:
			case 33171:
			case 33439:
			case 33441:
			case 33443:
			case 33445:
			case 33447:
			case 33600:
			case 33602:
			case 33604:
			case 33606:
			case 33608:
			case 41:
			case 44:
			case 46:
			case 33505:
			case 33507:
			case 33509:
			case 33667:
			case 33669:
			case 33671:
			case 65306:
			case 65307:
			case 65311:
			case 222:
			case 223:
			case 12289:
			case 12290:
			case 33685:
			case 33686:
			case 33:
			case 37:
			case 63:
			case 93:
			case 125:
			case 33265:
			case 33473:
			case 33516:
			case 33634:
			case 33678:
			case 65281:
				result = false;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Applies the Japanese rules first, then refuses further breaks after characters in its own
	/// first table and before those in its second.
	/// </summary>
	private bool CanLineBreak_TraditionalChinese(int character, int prevCharacter)
	{
		bool canBreak = CanLineBreak_Japanese(character, prevCharacter);
		if (canBreak)
		{
			switch (prevCharacter)
			{
			case 41309:
			case 41311:
			case 41313:
			case 41315:
			case 41317:
			case 41319:
			case 41321:
			case 41323:
			case 41325:
			case 41327:
			case 41329:
			case 41331:
			case 41333:
			case 41335:
			case 41337:
			case 41339:
			case 41341:
			case 41377:
			case 41379:
			case 41381:
			case 41383:
			case 41385:
			case 41387:
			case 40:
			case 91:
			case 123:
				canBreak = false;
				break;
			}
			if (canBreak)
			{
				switch (character)
				{
				case 41281:
				case 41282:
				case 41283:
				case 41284:
				case 41285:
				case 41286:
				case 41287:
				case 41288:
				case 41289:
				case 41290:
				case 41291:
				case 41292:
				case 41293:
				case 41294:
				case 41295:
				case 41296:
				case 41297:
				case 41298:
				case 41299:
				case 41300:
				case 41301:
				case 41302:
				case 41303:
				case 41304:
				case 41305:
				case 41306:
				case 41307:
				case 41308:
				case 41310:
				case 41312:
				case 41314:
				case 41316:
				case 41318:
				case 41320:
				case 41322:
				case 41324:
				case 41326:
				case 41328:
				case 41330:
				case 41332:
				case 41334:
				case 41336:
				case 41338:
				case 41340:
				case 41342:
				case 41378:
				case 41380:
				case 41382:
				case 41384:
				case 41386:
				case 41388:
				case 41:
				case 44:
				case 46:
				case 58:
				case 59:
				case 63:
				case 33:
				case 93:
				case 125:
					canBreak = false;
					break;
				}
			}
		}
		return canBreak;
	}

	/// <summary>
	/// Applies the Japanese rules first, then its own lists of characters that may not end a line
	/// and characters that may not start one.
	/// </summary>
	private bool CanLineBreak_SimplifiedChinese(int character, int prevCharacter)
	{
		bool canBreak = CanLineBreak_Japanese(character, prevCharacter);
		if (canBreak)
		{
			switch (prevCharacter)
			{
			case 41902:
			case 41904:
			case 41905:
			case 41906:
			case 41907:
			case 41908:
			case 41909:
			case 41910:
			case 41911:
			case 41912:
			case 41913:
			case 41390:
			case 41392:
			case 41394:
			case 41396:
			case 41398:
			case 41400:
			case 41402:
			case 41404:
			case 41406:
			case 40:
			case 91:
			case 123:
			case 41896:
			case 41947:
			case 41979:
				canBreak = false;
				break;
			}
			if (canBreak)
			{
				switch (character)
				{
				case 41378:
				case 41379:
				case 41380:
				case 41381:
				case 41382:
				case 41383:
				case 41384:
				case 41385:
				case 41386:
				case 41387:
				case 41388:
				case 41389:
				case 41391:
				case 41393:
				case 41395:
				case 41397:
				case 41399:
				case 41401:
				case 41403:
				case 41405:
				case 41407:
				case 41411:
				case 41895:
				case 41897:
				case 41900:
				case 41902:
				case 41:
				case 44:
				case 46:
				case 58:
				case 59:
				case 63:
				case 41914:
				case 41915:
				case 41919:
				case 41889:
				case 41890:
				case 41949:
				case 41952:
				case 41980:
				case 41981:
				case 33:
				case 93:
				case 125:
					canBreak = false;
					break;
				}
			}
		}
		return canBreak;
	}
}
