/*
 * Serialized asset naming one sprite in a UIAtlas, with its mirror flags, texture GUID and
 * four-entry integer border and inner margin arrays.
 */
using UnityEngine;

public sealed class UIAtlasSprite : ScriptableObject
{
	[SerializeField] public UIAtlas atlas;

	[SerializeField] public bool mirrorHorizontally = false;
    [SerializeField] public bool mirrorVertically = false;

	[SerializeField] public string spriteName = string.Empty;
	[SerializeField] public string textureGUID = string.Empty;

	[SerializeField] public int[] border = new int[] { 0, 0, 0, 0 };
	[SerializeField] public int[] innerMargin = new int[] { 0, 0, 0, 0 };
}
