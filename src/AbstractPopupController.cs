using System;
using UnityEngine;

/// <summary>
/// The base of every popup. Popups are shown one at a time by the PopupManager (PopupManager.LaunchPopup); a popup
/// closes through CloseButtonPressed, which tells OnPopupClosingBegins, has the manager close it (Close, by default
/// destroying it) and then tells OnPopupClosing.
/// </summary>
public abstract class AbstractPopupController : MonoBehaviour
{
	public delegate void popupClosing();

	/// <summary>Told once the popup has closed.</summary>
	public event popupClosing OnPopupClosing;

	/// <summary>Told when the popup starts to close.</summary>
	public event Action OnPopupClosingBegins;

	/// <summary>Whether tapping outside the popup (or the back key) closes it without an answer.</summary>
	public bool CanExitWithNoResponse = true;

	/// <summary>True once closing has begun.</summary>
	public bool IsPopupClosing { get; private set; }

	/// <summary>Removes the popup; the manager calls it when the popup closes.</summary>
	public virtual void Close()
	{
		Destroy(gameObject);
	}

	/// <summary>Lets the popup's controls take input, or not (while it enters or another popup covers it).</summary>
	public virtual void SetInteractive(bool isInteractive)
	{
	}

	/// <summary>The popup's close button: starts closing and has the manager close it.</summary>
	public virtual void CloseButtonPressed()
	{
		if (IsPopupClosing)
		{
			return;
		}
		IsPopupClosing = true;
		if (OnPopupClosingBegins != null)
		{
			OnPopupClosingBegins();
		}
		PopupManager.Instance.ClosePopup(this);
	}

	/// <summary>A tap outside the popup.</summary>
	public virtual void OverlayPressed()
	{
		if (CanExitWithNoResponse)
		{
			CloseButtonPressed();
		}
	}

	/// <summary>Whether the manager should hide its darkening overlay behind this popup.</summary>
	public virtual bool HideOverlay()
	{
		return false;
	}

	/// <summary>Called each frame by a tutorial step that waits on this popup.</summary>
	public virtual void tutorialUpdate(TutorialStep step)
	{
	}

	/// <summary>Called by a tutorial step once this popup has closed.</summary>
	public virtual void tutorialExit(TutorialStep step)
	{
	}

	/// <summary>The manager tells the listeners once the popup has closed.</summary>
	public void NotifyClosed()
	{
		IsPopupClosing = true;
		if (OnPopupClosing != null)
		{
			OnPopupClosing();
		}
	}
}
