/// <summary>
/// How a UIElement's margin is given: Normal is whole reference units (UIElement.Margin, a RectOffset); Float is
/// fractional reference units (UIElement.MarginFloat, a Rect of left, top, right, bottom).
/// </summary>
public enum MarginPresets
{
	/// <summary>
	/// Normal is first, so an unset MarginPresets field reads as Normal.
	/// </summary>
	Normal,
	Float
}
