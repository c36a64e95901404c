/*
 * A style asset that owns a UIFont. Find searches all loaded instances for a case-insensitive name
 * match and returns the first one, or null. Substitute initialises a replacement's font, makes the
 * existing style use that same font object, and broadcasts FontChanged.
 */
using System;
using ZALVATIA;
using UnityEngine;


public class UIFontStyle : UIStyle
{
	public UIFont font = new UIFont();

	public static UIFontStyle Find(string assetName)
	{
		// Look for the asset with the name provided
		UIFontStyle[] styleArray = Resources.FindObjectsOfTypeAll<UIFontStyle>();
		for (int itemIterator = 0; itemIterator < styleArray.Length; ++itemIterator)
		{
			if (string.Equals(styleArray[itemIterator].name, assetName, StringComparison.OrdinalIgnoreCase))
			{
				return styleArray[itemIterator];
			}
		}

		return null;
	}

	public static void Substitute(UIFontStyle existingStyle, UIFontStyle replacementStyle)
	{
		if (existingStyle != null && replacementStyle != null)
		{
			if (replacementStyle.font != null)
			{
				replacementStyle.font.Init(UIManager.Definition, replacementStyle);
				// Both styles now share one UIFont instance, so later changes to it affect both.
				existingStyle.font = replacementStyle.font;
				EventManager.BroadcastEvent("FontChanged", null);
			}
		}
	}
}
