using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class UIFontManager : MonoSingletonAuto<UIFontManager>
{
	#region Protected Methods (5)

	private struct CharStylePair {
		public readonly int c;
		public readonly UIFontStyle style;

		public CharStylePair(int character, UIFontStyle fontStyle) {
			this.c = character;
			style = fontStyle;
		}
	}
	private static Rect PackRect(int width, int height)
	{
		Rect rect = new Rect(0f, 0f, 0f, 0f);

		if (currentPackX + width < scaledFontAtlasWidth)
		{
			if (currentPackY + height < scaledFontAtlasHeight)
			{
				rect.x = currentPackX;
				rect.y = currentPackY;
				rect.width = width;
				rect.height = height;
				currentPackX += width;

				if (height > heighestPackY)
				{
					heighestPackY = height;
				}
			}
			else
			{
				ClearFontAtlas();
				ZALVATIA.EventManager.BroadcastEvent("FontChanged");
				return PackRect(width, height);
			}
		}
		else
		{
			currentPackY += heighestPackY;
			heighestPackY = 0;
			currentPackX = 0;
			return PackRect(width, height);
		}

		return rect;
	}
	private static Texture2D fontAtlasTexture = null;
	private static int fontAtlasWidth = 1024;

	private static int fontAtlasHeight = 1024;

	private static int scaledFontAtlasWidth = fontAtlasWidth * 2;

	private static int scaledFontAtlasHeight = fontAtlasHeight * 2;

	public static Texture2D FontAtlasTexture()
	{
		if (fontAtlasTexture == null)
		{
			CreateFontAtlas();
		}

		return fontAtlasTexture;
	}
	// Track the next available pack location
	private static int currentPackX = 0;
	private static int currentPackY = 0;
	private static int heighestPackY = 0;
	// Track all the Character & Style pairs that we have ensured are in the texture
	private static List<CharStylePair> characterInfoList = new List<CharStylePair>();

	public static void ResetFontAtlas(int width, int height)
	{
		characterInfoList.Clear();

		if (fontAtlasTexture != null)
		{
			UnityEngine.Object.Destroy(fontAtlasTexture);
		}

		fontAtlasWidth = width;
		fontAtlasHeight = height;
	}

	public static void ClearFontAtlas()
	{
		characterInfoList.Clear();
		currentPackX = 0;
		currentPackY = 0;
		heighestPackY = 0;
		Color[] pixels = new Color[scaledFontAtlasWidth * scaledFontAtlasHeight];

		fontAtlasTexture.SetPixels(pixels);
		fontAtlasTexture.Apply(false);
	}

	public static void CreateFontAtlas()
	{
		const TextureFormat format = TextureFormat.Alpha8;
		int textureScale = 1;

		if (ZALVATIA.UIManager.Definition == UIDefinition.HD)
		{
			// Someone thought ... let's make it so all UI uses the same scale,
			// but if we do that we end up with poor quality fonts, so double the atlas size
			textureScale = 2;
		}
		scaledFontAtlasWidth = textureScale * fontAtlasWidth;
		scaledFontAtlasHeight = textureScale * fontAtlasHeight;

		fontAtlasTexture = new Texture2D(scaledFontAtlasWidth, scaledFontAtlasHeight, format, false);
		if (fontAtlasTexture)
		{
			fontAtlasTexture.filterMode = FilterMode.Bilinear;
			fontAtlasTexture.wrapMode = TextureWrapMode.Clamp;
			ClearFontAtlas();
			textureID = fontAtlasTexture.GetNativeTexturePtr();
			nativeTexture = fontAtlasTexture.GetNativeTexturePtr();
		}
		characterInfoList.Clear();
	}

	private static IntPtr textureID;
	private static IntPtr nativeTexture;
	//ensures that the given texture is within the atlas
	public static void RequestCharactersInTextureSingleGlyph(string characters, UIFontStyle style)
	{
		//make sure we have a font atlas texture
		if (fontAtlasTexture == null)
		{
			CreateFontAtlas();
		}

		float maxY = float.NegativeInfinity;
		float minY = float.PositiveInfinity;
		int cval;

		if (characters.Length > 1 && !(characters.Length == 2 && char.IsSurrogatePair(characters, 0)))
		{
#if UNITY_IOS
		cval = Animator.StringToHash(characters);
#else
			cval = characters.GetHashCode() | int.MinValue;
#endif
			}
			else
			{
				cval = char.ConvertToUtf32(characters, 0);
			}


		CharStylePair newPair = new CharStylePair(cval, style);
		if (characterInfoList.Contains(newPair)) return;
		characterInfoList.Add(newPair);
		ProcessCharacter(cval, characters, style, ref minY, ref maxY);
	}

	//ensures that the given texture is within the atlas
	public static void RequestCharactersInTexture(string characters, UIFontStyle style)
	{
		//make sure we have a font atlas texture
		if (fontAtlasTexture == null)
		{
			CreateFontAtlas();
		}

		float maxY = float.NegativeInfinity;
		float minY = float.PositiveInfinity;
		for (int i = characters.Length - 1, j = 0; j <= i; j++)
		{
			int cval;
			string tempstr = SplitMultiCodePointString(characters, ref j, out cval, i);

			CharStylePair newPair = new CharStylePair(cval, style);
			if (characterInfoList.Contains(newPair)) { continue; }

			characterInfoList.Add(newPair);

			// If the char range is larger than a char, we need to make sure the char range is added to the atlas to use
			string str = tempstr ?? char.ConvertFromUtf32(cval);

				ProcessCharacter(cval, str, style, ref minY, ref maxY);
		}
	}

	private static bool IsEmojiPictographic(int c)
	{
		return (c >= 0x2600 && c <= 0x27bf)
			|| (c >= 0x1f300 && c <= 0x1f77f)
			|| (c >= 0x1f900 && c <= 0x1f9ff);
	}

	public static string SplitMultiCodePointString(string text, ref int index, out int charID, int endIndex)
	{
		int first = index;		// start of the possibly compound char sequence
		int last = index;		// end of the the range
		int c = 0;				// current char
		int c2 = 0;				// last c
		charID = 0;
		string str = null;

		while (index <= endIndex)
		{
			char ch = text[index];
			c = ch;
			bool isHighSurrogate = char.IsHighSurrogate(ch);
			if (isHighSurrogate)
			{
				c = char.ConvertToUtf32(text, index);
				++index;
			}
			++index;

			if (charID == 0) { charID = c; }

			// could be start of emoji
			if (IsEmojiPictographic((int)c))
			{
				last = index;
				if (index > endIndex)
				{
					break;
				}

				ch = text[index];
				c = ch;
				if (char.IsHighSurrogate(ch))
				{
					c = char.ConvertToUtf32(text, index);
					++index;
				}
				++index;

				// check for emoji variant modifier
				if (c >= 0x1f3fb && c <= 0x1f3ff) { last = index; c2 = c; continue; }
				if (c >= 0xfe00 && c <= 0xfe0f) { last = index; c2 = c; continue; }
			}
			else if (c >= 0x1f1E6 && c <= 0x1F1FF)
			{
				// regional indicator
				if (c2 >= 0x1f1E6 && c2 <= 0x1F1FF)
				{
					last = index;
					break;	// found pair, stop
				}
				else
				{
					last = index;
					c2 = c;
					continue;
				}
			}
			else if (isHighSurrogate)
			{
				last = index;
			}
			// continue Zero-width joiner sequence ...
			else if (c == 0x200c)    // zero-width non joiner
			{
				last = index;	// optional suffix
				c2 = c;
				continue;
			}
			if (c == 0x200d)    // zero-width joiner
			{
				last = index;
				c2 = c;
				continue;
			}

			// to get here it's not a complex emoji sequence, so just terminate
			break;
		}

		int len = last - first;
		if (len > 1)
		{
			str = text.Substring(first, len);
			if (len > 2)
			{
#if UNITY_IOS
			charID = Animator.StringToHash(str);
#else
				charID = str.GetHashCode() | int.MinValue;
#endif
			}
			index = last;
		}
		else if (len == 1)
		{
			index = last;
		}

		--index;

		return str;
	}

	private static bool isRandALCat(int c)
	{
		bool rtlCharacter = false;
		if (c >= 1470 && c <= 68479) {
			if (c <= 2142) {
				if (c == 1470)
					rtlCharacter = true;
				else if (c == 1472)
					rtlCharacter = true;
				else if (c == 1475)
					rtlCharacter = true;
				else if (c == 1478)
					rtlCharacter = true;
				else if (1488 <= c && c <= 1514)
					rtlCharacter = true;
				else if (1520 <= c && c <= 1524)
					rtlCharacter = true;
				else if (c == 1544)
					rtlCharacter = true;
				else if (c == 1547)
					rtlCharacter = true;
				else if (c == 1549)
					rtlCharacter = true;
				else if (c == 1563)
					rtlCharacter = true;
				else if (1566 <= c && c <= 1610)
					rtlCharacter = true;
				else if (1645 <= c && c <= 1647)
					rtlCharacter = true;
				else if (1649 <= c && c <= 1749)
					rtlCharacter = true;
				else if (1765 <= c && c <= 1766)
					rtlCharacter = true;
				else if (1774 <= c && c <= 1775)
					rtlCharacter = true;
				else if (1786 <= c && c <= 1805)
					rtlCharacter = true;
				else if (c == 1808)
					rtlCharacter = true;
				else if (1810 <= c && c <= 1839)
					rtlCharacter = true;
				else if (1869 <= c && c <= 1957)
					rtlCharacter = true;
				else if (c == 1969)
					rtlCharacter = true;
				else if (1984 <= c && c <= 2026)
					rtlCharacter = true;
				else if (2036 <= c && c <= 2037)
					rtlCharacter = true;
				else if (c == 2042)
					rtlCharacter = true;
				else if (2048 <= c && c <= 2069)
					rtlCharacter = true;
				else if (c == 2074)
					rtlCharacter = true;
				else if (c == 2084)
					rtlCharacter = true;
				else if (c == 2088)
					rtlCharacter = true;
				else if (2096 <= c && c <= 2110)
					rtlCharacter = true;
				else if (2112 <= c && c <= 2136)
					rtlCharacter = true;
				else if (c == 2142)
					rtlCharacter = true;
            } else if (c == 8207)
				rtlCharacter = true;
			else if (c >= 64285) {
				if (c == 64285)
					rtlCharacter = true;
				else if (64287 <= c && c <= 64296)
					rtlCharacter = true;
				else if (64298 <= c && c <= 64310)
					rtlCharacter = true;
				else if (64312 <= c && c <= 64316)
					rtlCharacter = true;
				else if (c == 64318)
					rtlCharacter = true;
				else if (64320 <= c && c <= 64321)
					rtlCharacter = true;
				else if (64323 <= c && c <= 64324)
					rtlCharacter = true;
				else if (64326 <= c && c <= 64449)
					rtlCharacter = true;
				else if (64467 <= c && c <= 64829)
					rtlCharacter = true;
				else if (64848 <= c && c <= 64911)
					rtlCharacter = true;
				else if (64914 <= c && c <= 64967)
					rtlCharacter = true;
				else if (65008 <= c && c <= 65020)
					rtlCharacter = true;
				else if (65136 <= c && c <= 65140)
					rtlCharacter = true;
				else if (65142 <= c && c <= 65276)
					rtlCharacter = true;
				else if (67584 <= c && c <= 67589)
					rtlCharacter = true;
				else if (c == 67592)
					rtlCharacter = true;
				else if (67594 <= c && c <= 67637)
					rtlCharacter = true;
				else if (67639 <= c && c <= 67640)
					rtlCharacter = true;
				else if (c == 67644)
					rtlCharacter = true;
				else if (67647 <= c && c <= 67669)
					rtlCharacter = true;
				else if (67671 <= c && c <= 67679)
					rtlCharacter = true;
				else if (67840 <= c && c <= 67867)
					rtlCharacter = true;
				else if (67872 <= c && c <= 67897)
					rtlCharacter = true;
				else if (c == 67903)
					rtlCharacter = true;
				else if (c == 68096)
					rtlCharacter = true;
				else if (68112 <= c && c <= 68115)
					rtlCharacter = true;
				else if (68117 <= c && c <= 68119)
					rtlCharacter = true;
				else if (68121 <= c && c <= 68147)
					rtlCharacter = true;
				else if (68160 <= c && c <= 68167)
					rtlCharacter = true;
				else if (68176 <= c && c <= 68184)
					rtlCharacter = true;
				else if (68192 <= c && c <= 68223)
					rtlCharacter = true;
				else if (68352 <= c && c <= 68405)
					rtlCharacter = true;
				else if (68416 <= c && c <= 68437)
					rtlCharacter = true;
				else if (68440 <= c && c <= 68466)
					rtlCharacter = true;
				else if (68472 <= c && c <= 68479)
					rtlCharacter = true;
			}
		}

        return rtlCharacter;
    }

	private static UIFont.CharInformation GetCharInfoAndStyle(int cval, ref UIFontStyle style)
	{
		int charInfoIndex = Array.FindIndex(style.font.FontInfo.characterInfo, x => x.charID == cval);
		UIFont.CharInformation charInfo = charInfoIndex >= 0 ? style.font.FontInfo.characterInfo[charInfoIndex] : null;

		// If font doesnt contain charactore search all fallbacks for it
		if (charInfo == null)
		{
			var fallbacks = style.font.FallbackFontStyles;
			if (fallbacks != null)
			{
				for (int i = 0, iMax = fallbacks.Length; i < iMax; ++i)
				{
					var fallbackStyle = fallbacks[i];
					charInfo = GetCharInfoAndStyle(cval, ref fallbackStyle);
					if (charInfo != null)
					{
						// Found a fallback style that has the char
						style = fallbackStyle;
						break;
					}
				}
			}
		}

		return charInfo;
	}

	private static void ProcessCharacter(int cval, string str, UIFontStyle fontStyle, ref float minY, ref float maxY)
	{
    }
	#endregion
}
