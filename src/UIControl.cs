using UnityEngine;

/// <summary>
/// An element that takes touches: its UIRoot sends it click (touch down), drag (touch moved), release (touch up
/// on it) and leave (touch up elsewhere) at the touch point in the control's own space (y down).
/// UIButton, UIDragControl and UIScrollViewer derive from it and hook the handlers into their root.
/// </summary>
public class UIControl : UIDecorator
{
	private bool pressed;

	/// <summary>
	/// Whether a touch that started on the control is still down.
	/// </summary>
	public bool Pressed
	{
		get { return pressed; }
	}

	protected virtual void OnClick(Vector2 clickPosition)
	{
		pressed = true;
	}

	protected virtual void OnRelease(Vector2 releasePosition)
	{
		pressed = false;
	}

	protected virtual void OnLeave(Vector2 leavePosition)
	{
		pressed = false;
	}

	protected virtual void OnDrag(Vector2 dragPosition)
	{
	}

	protected override void OnDisable()
	{
		pressed = false;
		base.OnDisable();
	}
}
