/// <summary>
/// The definition the mesh UI renders at, chosen from the screen size (ZALVATIA.UIManager.Definition).
/// </summary>
public enum UIDefinition
{
	Invalid,
	SD,
	HD
}
