using UnityEngine;

/// <summary>
/// The base of the mesh UI's style assets (UIFontStyle): a named ScriptableObject looked up by name.
/// </summary>
public class UIStyle : ScriptableObject
{
}
