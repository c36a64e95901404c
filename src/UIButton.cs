/*
 * Turns touch callbacks from root into button events for press, release, leave, long press and
 * hard press. OnEnable registers the handlers with root and OnDisable removes them. Each handler
 * is skipped while Disabled unless OperateDisabled is set. A press starts longClickTimer, and
 * Update advances it each frame to fire the long-click event. Update also polls touch pressure and
 * marks a hard press, so the release or leave that follows raises no event of its own.
 */
using System;
using UnityEngine;

public sealed class UIButton : UIControl
{
	public event Action<UIControl> onClickEvent;
	public event Action<UIControl> onReleaseEvent;
	public event Action<UIControl> onLeaveEvent;
	public event Action<UIControl> onLongClickEvent;
	public event Action<UIControl> onPressureTouchEvent;

	[SerializeField]
	protected bool updateBorder = false;

	[SerializeField]
	protected bool disabled = false;

	[SerializeField]
	protected bool operateDisabled = false;

	/// <summary>
	/// Set when a hard press fires; the next release or leave then skips its own event and clears
	/// the flag.
	/// </summary>
	protected bool inPressureTouch = false;

	// This should be exported to the inspector so designers can change the desired time interval without pestering programmers
	public float longClickTime = 1f;
	/// <summary>
	/// Negative means no press is being timed; OnClick sets it to 0, and Update adds frame time
	/// until it passes longClickTime, or until a release, leave or fired event sets it back to -1.
	/// </summary>
	protected float longClickTimer = -1f;

	public int UserData { get; set; }
	public bool UpdateBorder
	{
		get { return updateBorder; }
		set { updateBorder = value; }
	}
	public bool Disabled
	{
		get { return disabled; }
		set
		{
			if (disabled != value)
			{
				disabled = value;
				NotifyPropertyChanged("Disabled");
			}
		}
	}
	public bool OperateDisabled
	{
		get { return operateDisabled; }
		set
		{
			if (operateDisabled != value)
			{
				operateDisabled = value;
				NotifyPropertyChanged("OperateDisabled");
			}
		}
	}

#region overide

	protected override void OnEnable()
	{
		base.OnEnable();
		if (root != null)
		{
			root.InstallTouchEventsForElement(this, OnClick, OnRelease, OnLeave, null);
		}
	}
	protected override void OnDisable()
	{
		base.OnDisable();
		if (root != null)
		{
			root.RemoveTouchEventsForElement(this, OnClick, OnRelease, OnLeave, null);
		}
	}
	protected override void OnDestroy()
	{
		ResetAllEvents();
		base.OnDestroy();
	}

#endregion

#region recursion

	public override void RefreshParentChildRelationships()
	{
		base.RefreshParentChildRelationships();
		if (root != null && gameObject.activeInHierarchy)
		{
			root.InstallTouchEventsForElement(this, OnClick, OnRelease, OnLeave, OnDrag);
		}
	}

#endregion

#region eventhandler

	public override void ResetAllEvents()
	{
		base.ResetAllEvents();
		onClickEvent = null;
		onReleaseEvent = null;
		onLeaveEvent = null;
		onLongClickEvent = null;
		onPressureTouchEvent = null;
	}
	protected override void OnClick(Vector2 clickPosition)
	{
		// OperateDisabled lets a disabled button still take input and raise its events.
		if (!disabled || operateDisabled)
		{
			longClickTimer = 0;
			base.OnClick(clickPosition);
			UpdateDisplayState(true);

			if (onClickEvent != null)
			{
				onClickEvent(this);
			}
		}
	}
	protected override void OnRelease(Vector2 releasePosition)
	{
		// Reset before the disabled check, so no long click can fire after the touch ends, even on
		// a disabled button.
		longClickTimer = -1;
		if (!disabled || operateDisabled)
		{
			base.OnRelease(releasePosition);
			UpdateDisplayState(false);

			// A hard press already reported this touch, so the plain release event is suppressed.
			if (!inPressureTouch && onReleaseEvent != null)
			{
				onReleaseEvent(this);
			}

			inPressureTouch = false;
		}
	}
	protected override void OnLeave(Vector2 releasePosition)
	{
		longClickTimer = -1;
		if (!disabled || operateDisabled)
		{
			base.OnLeave(releasePosition);
			UpdateDisplayState(false);

			if (!inPressureTouch && onLeaveEvent != null)
			{
				onLeaveEvent(this);
			}

			inPressureTouch = false;
		}
	}
	
#endregion

	void UpdateDisplayState(bool pressed)
	{
		if (updateBorder)
		{
			// With UpdateBorder set, the pressed look is shown by swapping this child border's
			// sprite name.
			UIBorder uiBorder = GetComponentInChildren<UIBorder>();
			if (uiBorder)
			{
				// The pressed sprite is the normal name plus this suffix, so ok becomes ok down;
				// the EndsWith checks keep repeated calls from stacking or stripping it twice.
				string suffix = " down";
				string sprite = uiBorder.AtlasSprite;
				bool hasSuffix = sprite.EndsWith(suffix);
				if (pressed)
				{
					if (!hasSuffix)
					{
						uiBorder.AtlasSprite = sprite + suffix;
					}
				}
				else
				{
					if (hasSuffix)
					{
						uiBorder.AtlasSprite = sprite.Remove(sprite.Length - suffix.Length, suffix.Length);
					}
				}	
			}
		}
	}

	public void Update()
	{
		// The timer only advances while a long-click handler is attached.
		if (onLongClickEvent != null && longClickTimer >= 0f)
		{
			longClickTimer += Time.deltaTime;
			if (longClickTimer > longClickTime)
			{
				onLongClickEvent(this);
				longClickTimer = -1f;
			}
		}
		// A hard press counts only while a press is still being timed, so it fires at most once
		// per touch.
		if (onPressureTouchEvent != null && longClickTimer >= 0f)
		{
			if (GetHasPressureTouch())
			{
				inPressureTouch = true;
				onPressureTouchEvent(this);
				longClickTimer = -1f;
			}
		}
	}

	public void ForceReleaseEvent()
	{
		// Simulates a touch ending at the button's centre, which resets the timer, restores the
		// sprite and raises the release event.
		OnRelease(FinalRect.center);
	}

    public static bool GetHasPressureTouch()
    {
        bool bPressure = false;
        if (Input.touchPressureSupported)
        {
            Touch[] touches = Input.touches;
            if (touches != null && touches.Length == 1)
            {
                Touch touch = touches[0];
                // The threshold lies halfway between 1, Unity's average touch pressure, and the
                // device maximum, so with a maximum of 5 the touch needs 3 or more; only a single
                // active touch is considered.
                float maxPressure = (1.0F + touch.maximumPossiblePressure) * 0.5F;
                if (touch.pressure >= maxPressure)
                {
                    bPressure = true;
                }
            }
        }
        return bPressure;
    }
}
