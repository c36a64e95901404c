/*
 * Describes a UI font and supplies the per-character metrics used to measure text. Init prepares
 * the font for SD or HD. A dynamic font takes its texture from the Unity Font and registers a
 * rebuild callback, while a bitmap font loads its texture and material from resources. The
 * matching FontInformation then becomes current, and for a bitmap font its character map is
 * rebuilt. CharacterWidth and GetCharacterInformation fall back to the missing-character glyph,
 * and system and dynamic fonts collect characters in requestString so they can be rasterised on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using ZALVATIA;
using UnityEngine;

[Serializable]
public sealed class UIFont
{
	[Serializable]
	public class CharInformation
	{
		/// <summary>
		/// A charID of -1 marks an unset glyph. CharacterWidth treats a missing-character glyph
		/// with this ID as not found, which gives a width of 0.
		/// </summary>
		public int charID = -1;
		public int uvX;
		public int uvY;
		/// <summary>
		/// uvW, uvH and flipped are not serialized. They are set only by the dynamic-font path of
		/// RebuildDictionaries.
		/// </summary>
		[NonSerialized]
		public short uvW;
		[NonSerialized]
		public short uvH;
		public float w;
		public int h;
		public float offsetX;
		public int offsetY;
		public float advanceX;
		[NonSerialized]
		public bool flipped;
		/// <summary>
		/// These are parallel serialized lists that RebuildDictionaries zips into kerningInfo.
		/// Kerning is stored on the earlier character and keyed by the ID of the character that
		/// follows it.
		/// </summary>
		public List<int> kerningKeys;
		public List<int> kerningValues;
		[HideInInspector]
		public Dictionary<int, int> kerningInfo;
	}

	[Serializable]
	public sealed class FontInformation
	{
		/// <summary>
		/// characterMap is the runtime lookup. Unity does not serialize a Dictionary, so it is
		/// rebuilt from characterInfo for bitmap fonts or from the Unity font for dynamic fonts.
		/// </summary>
		[HideInInspector]
		public Dictionary<int, CharInformation> characterMap = new Dictionary<int, CharInformation>();
		public CharInformation[] characterInfo = new CharInformation[0];
		public float ascent = 0.0f;
		public float lineHeight = 32.0f;
		public float midlineAdjust = 0.0f;
		public float scaleW = 1.0f;
		public float scaleH = 1.0f;
		public float maxNumericWidth = 0.0f;
		public float maxCharacterWidth = 0.0f;
		/// <summary>
		/// Accumulates characters to rasterise for system and dynamic fonts. SetDynamicFont clears
		/// it when reset is true.
		/// </summary>
		[HideInInspector]
		public StringBuilder requestString = new StringBuilder();
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct GlyphMetrics
	{
		public int glyphWidth;
		public int glyphHeight;
		public int bearingX;
		public int bearingY;
		public int textureWidth;
		public int textureHeight;
	}


	public enum TextMetrics
	{
		Height,
		Ascent,
		Descent,
		AdvanceX
	}

	public enum Alignment
	{
		Left,
		Center,
		Right
	}

	public enum FontType
	{
		Bitmap,
		Dynamic,
		System
	}

	/// <summary>
	/// CharacterWidth gives every glyph maxCharacterWidth under ForcedProportional and gives digits
	/// maxNumericWidth under ForcedProportionalNumericOnly. All other cases use the glyph's advance
	/// plus kerning.
	/// </summary>
	public enum FontSpacing
	{
		Native,
		ForcedProportional,
		ForcedProportionalNumericOnly,
		Proportional
	}

	[SerializeField]
	private string name = string.Empty;
	[SerializeField]
	private string familyName = string.Empty;
	[SerializeField]
	private FontType type;
	[SerializeField]
	private float scaleAdjustment = 1.0f;
	[SerializeField]
	private bool fixedWidthDigits = false;
	/// <summary>
	/// For system fonts, ProcessFontInfo picks one of these sizes. In HD their ratio becomes
	/// dynamicFontScaler.
	/// </summary>
	[SerializeField]
	private int dynamicFontSizeSD = 16;
	[SerializeField]
	private int dynamicFontSizeHD = 32;
	/// <summary>
	/// ID of the glyph that stands in for absent characters. Init resolves it into
	/// missingCharacter.
	/// </summary>
	[SerializeField]
	private int missingCharacterID;
	[SerializeField]
	private string imageResourceSD = string.Empty;
	[SerializeField]
	private string infoResourceSD = string.Empty;
	[SerializeField]
	private string materialResourceSD = string.Empty;

	[SerializeField]
	private string imageResourceHD = string.Empty;
	[SerializeField]
	private string infoResourceHD = string.Empty;
	[SerializeField]
	private string materialResourceHD = string.Empty;

	[SerializeField]
	private Font dynamicFontAsset;

	/// <summary>
	/// The X value is added to each dynamic glyph's advance. The Y value is added to lineHeight
	/// when the glyphs span more than lineHeight.
	/// </summary>
	[SerializeField]
	private int spacingAdjustXSD;
	[SerializeField]
	private int spacingAdjustYSD;
	[SerializeField]
	private int spacingAdjustXHD;
	[SerializeField]
	private int spacingAdjustYHD;
	[SerializeField]
	private int characterBorderSD;
	[SerializeField]
	private int characterBorderHD;

	[SerializeField]
	private int shoeboxOffsetSD;
	[SerializeField]
	private int shoeboxOffsetHD;

	[SerializeField]
	private int shoeboxYAdjustSD;
	[SerializeField]
	private int shoeboxYAdjustHD;

	[SerializeField]
	private float outlineSize;
	[SerializeField]
	private float dropShadowSize;

	[SerializeField]
	private UIFontStyle[] fallbackFontStyles;

	[SerializeField]
	private FontInformation fontInfoSD = new FontInformation();
	[SerializeField]
	private FontInformation fontInfoHD = new FontInformation();
	/// <summary>
	/// Points at fontInfoSD or fontInfoHD, chosen by Init or, for system fonts, by ProcessFontInfo.
	/// </summary>
	private FontInformation fontInfo;

	private Material fontMaterial;
	private Texture2D image;

	private int dynamicFontSize;
	private float dynamicFontScaler;

	/// <summary>
	/// Starts as Invalid and is set by Init. While it holds anything other than SD, including
	/// before the first Init, the spacing properties return the HD values.
	/// </summary>
	private UIDefinition previousDefinition = UIDefinition.Invalid;

	/// <summary>
	/// The curly quotation marks that ValidateString replaces.
	/// </summary>
	private static char[] invalidStringChars = { '‘', '’', '“', '”' };
	private float fontScaler = 1.0f;

	private CharInformation missingCharacter;
	private static List<int> loadedFonts = new List<int>();
	
	#region properties

	public FontType Type { get { return type; } set { type = value; } }
	public string Name
	{
		get { return name; }
	}
	public string FamilyName
	{
		get { return familyName; }
	}
	public float ScaleAdjustment 
	{
		get { return scaleAdjustment; }
	}
	public int MissingCharacterID 
	{ 
		get { return missingCharacterID; } 
	}
	public bool FixedWidthDigits 
	{ 
		get { return fixedWidthDigits; } 
	}
	public Font DynamicFontAsset
	{
		get
		{
			return dynamicFontAsset;
		}
		set
		{
			SetDynamicFont(value);
		}
	}

	public int DynamicFontSize { get { return dynamicFontSize; } }
	public float DynamicFontScaler
	{
		get { return dynamicFontScaler; }
	}

	public Material FontMaterial
	{
		get { return fontMaterial; }
	}

	public FontInformation FontInfo
	{
		get { return fontInfo; }
	}

	public float OutlineSize
	{
		get { return outlineSize; }
	}

	public float DropShadowSize
	{
		get { return dropShadowSize; }
	}

	public UIFontStyle[] FallbackFontStyles
	{
		get { return fallbackFontStyles; }
	}

	public int SpacingAdjustX
	{
		get { return previousDefinition == UIDefinition.SD ? spacingAdjustXSD : spacingAdjustXHD; }
	}

	public int SpacingAdjustY
	{
		get { return previousDefinition == UIDefinition.SD ? spacingAdjustYSD : spacingAdjustYHD; }
	}

	public int ShoeboxYAdjust
	{
		get { return previousDefinition == UIDefinition.SD ? shoeboxYAdjustSD : shoeboxYAdjustHD; }
	}
	#endregion //properties

	public static string ArabicShaping(string text)
	{
		return RTLService.RTL.Convert(text, RTLService.RTL.NumberFormat.ARABIC, true);
	}

	/// <summary>
	/// Fonts compare equal by name alone. other must not be null.
	/// </summary>
	public bool Equals(UIFont other)
	{
		if (this.name == other.name)
			return true;

		return false;
	}

	public void Init(UIDefinition definition, UIFontStyle style)
	{
		if (Type == FontType.Dynamic)
		{
			if (dynamicFontAsset)
			{
				if (!dynamicFontAsset.dynamic )
				{
					DebugLog.Error("Font needs dynamic option ticking (" + dynamicFontAsset.name + ")");
				}
				
				Shader shader = Shader.Find("ZALVATIA/GUI/Text/Basic");
				image = (dynamicFontAsset.material.mainTexture as Texture2D);

				if (shader != null)
				{
					fontMaterial = new Material(shader);
				}
				else
				{
					DebugLog.Error("Please ensure ZALVATIA/GUI/Text/Basic shader is in the project");
				}

				// Any callback already registered is left in place.
				if (dynamicFontAsset.textureRebuildCallback == null)
				{
					dynamicFontAsset.textureRebuildCallback = TextureRebuildCallback;
				}
			}
		}
		else if (Type != FontType.System)
		{
			LoadResources( definition );
		}

		// A font that still has no material, such as a system font or a bitmap font whose material
		// resource did not load, gets a transparent-shader material.
		if (fontMaterial == null)
		{
			fontMaterial = new Material( Shader.Find("ZALVATIA/GUI/Transparent") );
		}

		if (fontMaterial != null)
		{
			fontMaterial.mainTexture = image;

			// Replaces VERTEX_COLOUR_OFF with VERTEX_COLOUR_ON and keeps the material's other
			// keywords.
			List<string> materialKeywords = new List<string>( fontMaterial.shaderKeywords );
			materialKeywords.Remove("VERTEX_COLOUR_OFF");
			materialKeywords.AddUnique( "VERTEX_COLOUR_ON" );
			fontMaterial.shaderKeywords = materialKeywords.ToArray();
		}

		// ProcessFontInfo acts only for system fonts, so bitmap fonts pass through here unchanged.
		// fontInfo is assigned again just below.
		if (Type != FontType.Dynamic)
		{
			ProcessFontInfo( definition, style, null );
		}

		if (definition == UIDefinition.SD)
		{
			fontInfo = fontInfoSD;
		}
		else
		{
			fontInfo = fontInfoHD;
		}
		
		// Only bitmap fonts build their map here. Dynamic fonts rebuild theirs in
		// RequestCharactersInTexture.
		if (Type == FontType.Bitmap)
		{
			RebuildDictionaries();
		}

		// This lookup must follow the fontInfo assignment because it reads that map. During the
		// lookup missingCharacter still holds its earlier value, so an absent ID yields null on
		// the first Init and the previous glyph after that.
		GetCharacterInformation(missingCharacterID, out missingCharacter);

		previousDefinition = definition;

		if (fallbackFontStyles != null)
		{
			foreach (UIFontStyle fallbackFontStyle in fallbackFontStyles)
			{
				// Fallback fonts are initialised with UIManager.Definition, not the definition
				// passed in.
				fallbackFontStyle.font.Init(UIManager.Definition, fallbackFontStyle);
			}
		}
	}

	public void SystemFontCalculateMaxNumericWidth(UIFontStyle style, FontInformation info)
	{

	}

	public void ProcessFontInfo(UIDefinition definition, UIFontStyle style, TextAsset textInfo, bool inEditMode=false)
	{
		if (Type == FontType.System)
		{
			FontInformation info;

			if ( definition == UIDefinition.HD )
			{
				info = fontInfoHD;

				dynamicFontSize = dynamicFontSizeHD;
				// The float cast avoids integer division: with sizes 24 and 16 the scaler is 1.5,
				// where integer division would give 1. SD always uses 1.
				dynamicFontScaler = ((float)dynamicFontSizeHD / dynamicFontSizeSD);
			}
			else
			{
				info = fontInfoSD;

				dynamicFontSize = dynamicFontSizeSD;
				dynamicFontScaler = 1.0f;
			}

			
			// System fonts take their scale from UIFontManager's atlas texture. The
			// widest-character values are reset to 0 here.
			info.scaleW = UIFontManager.FontAtlasTexture().width;
			info.scaleH = UIFontManager.FontAtlasTexture().height;
			info.maxNumericWidth = 0;
			info.maxCharacterWidth = 0;

			fontInfo = info;

			SystemFontCalculateMaxNumericWidth(style, info);
		}
	}

	public void RequestCharactersInTexture(UIFontStyle style)
	{
		if (dynamicFontAsset)
		{
			// After the request the map is rebuilt, because glyph positions in Unity's font
			// texture can change.
			dynamicFontAsset.RequestCharactersInTexture(FontInfo.requestString.ToString(), dynamicFontSize);
			RebuildDictionaries();
		}
		else if (Type == FontType.System)
		{
			UIFontManager.RequestCharactersInTexture(FontInfo.requestString.ToString(), style);
		}
	}

	void TextureRebuildCallback()
	{
		// Unity calls this when the dynamic font texture is rebuilt, and SetDynamicFont calls it
		// directly.
		EventManager.BroadcastEvent("FontChanged",null);
	}

	private void RebuildDictionaries()
	{
		// Clearing first removes glyphs left from an earlier texture layout.
		fontInfo.characterMap.Clear();

		if (Type == FontType.Dynamic)
		{
			CharacterInfo[] sourceInfoArray = null;
			float sourceW = 0.0f;
			float sourceH = 0.0f;

			sourceInfoArray = dynamicFontAsset.characterInfo;
			sourceW = dynamicFontAsset.material.mainTexture.width;
			sourceH = dynamicFontAsset.material.mainTexture.height;

			if (sourceInfoArray != null)
			{
				float minY = Mathf.Infinity;
				float maxY = Mathf.NegativeInfinity;

				// This path chooses its spacing by UIManager.Definition, not by the definition
				// given to Init.
				int characterBorder = spacingAdjustXSD;
				int characterYBorder = spacingAdjustYSD;
				int shoeboxAdjust =	shoeboxYAdjustSD;

				if (UIManager.Definition == UIDefinition.HD)
				{
					characterBorder = spacingAdjustXHD;
					characterYBorder = spacingAdjustYHD;
					shoeboxAdjust = shoeboxYAdjustHD;
				}

				for (int infoIt = 0; infoIt < sourceInfoArray.Length; ++infoIt)
				{
					CharInformation bri = new CharInformation();
					bri.charID = sourceInfoArray[infoIt].index;
					// Advance is truncated to whole pixels before the spacing is added. UVs are
					// converted to pixels with a top-left origin: uv.y of 0.25 in a 256-high
					// texture gives uvY 192. Heights and vertical offsets are negated so they
					// point down.
					bri.advanceX = (int)sourceInfoArray[infoIt].width + characterBorder;
					bri.uvX = (int)(sourceInfoArray[infoIt].uv.x * sourceW);
					bri.uvY = (int)((1f - sourceInfoArray[infoIt].uv.y) * sourceH);
					bri.uvW = (short)(sourceInfoArray[infoIt].uv.width * sourceW);
					bri.uvH = (short)(-(sourceInfoArray[infoIt].uv.height * sourceH));
					bri.w = (int)(sourceInfoArray[infoIt].vert.width);
					bri.h = (int)(-sourceInfoArray[infoIt].vert.height);
					bri.offsetX = (int)sourceInfoArray[infoIt].vert.x;
					bri.offsetY = (int)(-sourceInfoArray[infoIt].vert.y);

					bri.flipped = sourceInfoArray[infoIt].flipped;

					minY = Mathf.Min(minY, bri.offsetY);
					maxY = Mathf.Max(maxY, bri.offsetY + bri.h);

					// When character IDs repeat, the first entry wins. The bitmap path does the
					// same.
					if (!fontInfo.characterMap.ContainsKey(bri.charID))
					{
						fontInfo.characterMap.Add(bri.charID, bri);
					}
				}

				// Account for the shoebox being larger than we need
				if (maxY - minY > fontInfo.lineHeight)
				{
					// lineHeight only grows. Glyphs spanning -20 to 14 give 34, which exceeds 32,
					// so with a border of 2 and an adjust of 1 lineHeight becomes 37.
					fontInfo.lineHeight = maxY - minY + characterYBorder + shoeboxAdjust;
				}

				// Recentre characters again
				foreach (KeyValuePair<int, CharInformation> characterEntry in fontInfo.characterMap)
				{
					CharInformation character = characterEntry.Value;
					// With minY -20 and shoeboxAdjust 1, an offsetY of -20 becomes 1, so the
					// topmost glyph sits at the adjust value.
					character.offsetY -= (int)minY - shoeboxAdjust;
				}
			}
		}
		else
		{
			for (int informationIterator = 0; informationIterator < fontInfo.characterInfo.Length; ++informationIterator)
			{
				CharInformation characterInformation = fontInfo.characterInfo[informationIterator];
				if (!fontInfo.characterMap.ContainsKey(characterInformation.charID))
				{
					fontInfo.characterMap.Add(characterInformation.charID, characterInformation);
				}

				if (characterInformation.kerningKeys != null && characterInformation.kerningKeys.Count > 0)
				{
					// kerningInfo is reused and cleared, so each rebuild starts empty.
					if (characterInformation.kerningInfo == null)
					{
						characterInformation.kerningInfo = new Dictionary<int, int>();
					}
					else
					{
						characterInformation.kerningInfo.Clear();
					}

					for (int kerningIterator = 0; kerningIterator < characterInformation.kerningKeys.Count; ++kerningIterator)
					{
						// A pair that throws is skipped and the rest are kept. This happens with a
						// duplicate key or when kerningValues is shorter than kerningKeys.
						try
						{							
							characterInformation.kerningInfo.Add(characterInformation.kerningKeys[kerningIterator], characterInformation.kerningValues[kerningIterator]);
						}
						catch
						{
						
						}
					}
				}
			}
		}
	}

	void ForceLowAsciiChar(ref string character)
	{
	}

	public static void ValidateString(ref string text)
	{
		// text must not be null.
		if (text.IndexOfAny(invalidStringChars) < 0)
			return;

		// Avoid allocation unless we need to
		char[] buffer = new char[text.Length];

		// Each curly quote is replaced by its straight form at the same index, so the length and
		// positions stay the same.
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			switch (c)
			{
				case '\u2018':
					buffer[i] = '\'';
					break;
				case '\u2019':
					buffer[i] = '\'';
					break;
				case '\u201c':
					buffer[i] = '\"';
					break;
				case '\u201d':
					buffer[i] = '\"';
					break;
				default:
					buffer[i] = c;
					break;
			}
		}

		text = new string(buffer);
	}

	public void LoadResources(UIDefinition definition)
	{
		if (Type != FontType.System)
		{
			// A name with no resources folder in its path becomes an empty string.
			image = Resources.Load(GetResourceName(definition == UIDefinition.SD ? imageResourceSD : imageResourceHD), typeof(Texture2D)) as Texture2D;
		}

		// The material is loaded even for system fonts. It is copied, so the texture and keywords
		// that Init sets never touch the loaded asset. If loading fails, fontMaterial keeps its
		// earlier value.
		Material material = Resources.Load(GetResourceName(definition == UIDefinition.SD ? materialResourceSD : materialResourceHD), typeof(Material)) as Material;

		if (material != null)
		{
			fontMaterial = new Material(material);
		}
	}

	// Remove the resources/ part from the start of the path and the extension from the end
	public static string GetResourceName(string name)
	{
		int index = name.IndexOf("resources/", StringComparison.OrdinalIgnoreCase);
		if (index != -1)
		{
			// For Assets/Resources/Fonts/Big.png, the match is at index 7. Skipping 10 characters
			// gives Fonts/Big.png, and dropping the extension gives Fonts/Big. Matching ignores
			// case and uses the first occurrence.
			return System.IO.Path.ChangeExtension(name.Substring(index + "resources".Length + 1), null);
		}

		return string.Empty;
	}

	public float CharacterWidth( int character, string characterString, int previousCharacter, UIFontStyle style, int size, FontSpacing fontSpacing = FontSpacing.Native, bool lineStart = false )
	{
		float width = 0.0f;

		// GetCharacterInformation reports success whenever a missing-character glyph exists. So a
		// system font requests a glyph only when the character is absent and no such glyph is set.
		// Tab, line feed and carriage return are never requested.
		if (Type == FontType.System)
		{
			CharInformation info = null;
			if (FontInfo != null)
			{
				switch (character)
				{
				case '\t':
				case 10:
				case 13:
					break;

				default:
					if (GetCharacterInformation(character, out info) == false)
					{
						FontInfo.requestString.Append( characterString );

						UIFontManager.RequestCharactersInTextureSingleGlyph(characterString, style);
					}
					break;
				}
			}
		}

		CharInformation characterInformation;
		// An absent character is swapped for the missing-character glyph. character becomes that
		// glyph's ID, so the advance and kerning below are read from the substitute.
		bool found = fontInfo.characterMap.TryGetValue(character, out characterInformation);
		if (!found && missingCharacter != null)
		{
			characterInformation = missingCharacter;
			if (characterInformation.charID != -1)
			{
				character = characterInformation.charID;
				found = true;
			}
		}

		if (found)
		{
			if (fontSpacing == FontSpacing.ForcedProportional)
			{
				width = fontInfo.maxCharacterWidth;
			}
			else if (fontSpacing == FontSpacing.ForcedProportionalNumericOnly &&
						Char.IsDigit(characterString, 0))
			{
				width = fontInfo.maxNumericWidth;
			}
			else
			{
				CharInformation previousInformation;
				// A previousCharacter of 0 means there is no predecessor. If A holds kerning -2
				// for V and V advances 10, the width of V after A is 8.
				if (previousCharacter != 0 && 
					fontInfo.characterMap.TryGetValue(previousCharacter, out previousInformation))
				{
					int kerning;
					if (previousInformation.kerningInfo != null &&
						previousInformation.kerningInfo.TryGetValue(character, out kerning))
					{
						width += kerning;
					}
				}
				width += fontInfo.characterMap[character].advanceX;
			}

			// This also applies to forced widths. An advance of 10 with offsetX 1 gives 9.
			if (lineStart)
			{
				width -= characterInformation.offsetX;
			}
		}

		return width;
	}

	public bool GetCharacterInformation(int character, out CharInformation characterInfo)
	{
		// Before Init sets fontInfo, this returns false and hands back missingCharacter. After
		// that, a return of false means the character is absent and no missing-character glyph
		// exists.
		if (fontInfo == null)
		{
			characterInfo = missingCharacter;
			return false;
		}
		bool found = fontInfo.characterMap.TryGetValue(character, out characterInfo);
		if (!found && missingCharacter != null)
		{
			characterInfo = missingCharacter;
			found = true;
		}

		return found;
	}

	public void SetDynamicFont(Font font, bool reset = true)
	{
		// Ignored for a null font or a non-dynamic type. With reset, fontInfo must already be set
		// by Init. No rebuild callback is registered on the new font here.
		if (font != null && Type == FontType.Dynamic)
		{
			dynamicFontAsset = font;

			if (reset)
			{
				fontInfo.requestString.Length = 0;
			}

			TextureRebuildCallback();
		}
	}
}
