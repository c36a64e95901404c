using System.Collections;
using System.Collections.Generic;
using log4net;
using UnityEngine;

/// <summary>
/// Shows the popups, one at a time, above the screens. LaunchPopup shows a popup at once when none is open; else it
/// queues it (shown when the open ones have closed) or, when not queued, shows it above the open one, which comes
/// back when it closes. A popup that enters shielded takes no input until its entrance is over.
/// </summary>
public class PopupManager : MonoSingletonAuto<PopupManager>
{
	private static readonly ILog Logger = LogManager.GetLogger(typeof(PopupManager));

	/// <summary>How long a shielded popup's entrance keeps it from taking input.</summary>
	public float EntranceShieldSeconds = 0.3f;

	/// <summary>The darkening overlay behind the open popup (optional).</summary>
	public GameObject Overlay;

	private readonly Queue<AbstractPopupController> queue = new Queue<AbstractPopupController>();
	private readonly Stack<AbstractPopupController> covered = new Stack<AbstractPopupController>();

	/// <summary>The popup shown on top (null when none is open).</summary>
	public AbstractPopupController CurrentPopup { get; private set; }

	public static void LaunchPopup(AbstractPopupController popup, bool addToQueueIfPopupOpen = true, bool popupEntranceWouldShield = true)
	{
		if (popup == null)
		{
			return;
		}
		Instance.Launch(popup, addToQueueIfPopupOpen, popupEntranceWouldShield);
	}

	private void Launch(AbstractPopupController popup, bool addToQueueIfPopupOpen, bool popupEntranceWouldShield)
	{
		if (CurrentPopup == popup)
		{
			return;
		}
		popup.transform.SetParent(transform, false);

		if (CurrentPopup != null)
		{
			if (addToQueueIfPopupOpen)
			{
				popup.gameObject.SetActive(false);
				queue.Enqueue(popup);
				Logger.Info("[PopupManager] Queued " + popup.name);
				return;
			}
			CurrentPopup.SetInteractive(false);
			covered.Push(CurrentPopup);
		}
		Show(popup, popupEntranceWouldShield);
	}

	private void Show(AbstractPopupController popup, bool shield)
	{
		CurrentPopup = popup;
		popup.gameObject.SetActive(true);
		if (Overlay != null)
		{
			Overlay.SetActive(!popup.HideOverlay());
		}
		Logger.Info("[PopupManager] Showing " + popup.name);
		if (shield && EntranceShieldSeconds > 0f && gameObject.activeInHierarchy)
		{
			popup.SetInteractive(false);
			StartCoroutine(EndEntranceShield(popup));
		}
		else
		{
			popup.SetInteractive(true);
		}
	}

	private IEnumerator EndEntranceShield(AbstractPopupController popup)
	{
		yield return new WaitForSeconds(EntranceShieldSeconds);
		if (popup != null && popup == CurrentPopup)
		{
			popup.SetInteractive(true);
		}
	}

	/// <summary>Closes a popup (the one on top when none is given) and shows the next one.</summary>
	public void ClosePopup(AbstractPopupController popup = null)
	{
		if (popup == null)
		{
			popup = CurrentPopup;
		}
		if (popup == null)
		{
			return;
		}

		bool wasCurrent = popup == CurrentPopup;
		if (wasCurrent)
		{
			CurrentPopup = null;
		}
		else
		{
			RemoveWaiting(popup);
		}

		popup.Close();
		popup.NotifyClosed();

		if (wasCurrent && CurrentPopup == null)
		{
			ShowNext();
		}
	}

	/// <summary>Closes the open popups and drops the queued ones.</summary>
	public void CloseAllPopups()
	{
		while (queue.Count > 0)
		{
			AbstractPopupController queued = queue.Dequeue();
			if (queued != null)
			{
				queued.Close();
				queued.NotifyClosed();
			}
		}
		while (covered.Count > 0)
		{
			AbstractPopupController under = covered.Pop();
			if (under != null)
			{
				under.Close();
				under.NotifyClosed();
			}
		}
		if (CurrentPopup != null)
		{
			AbstractPopupController current = CurrentPopup;
			CurrentPopup = null;
			current.Close();
			current.NotifyClosed();
		}
		if (Overlay != null)
		{
			Overlay.SetActive(false);
		}
	}

	private void ShowNext()
	{
		while (covered.Count > 0)
		{
			AbstractPopupController under = covered.Pop();
			if (under != null)
			{
				CurrentPopup = under;
				under.SetInteractive(true);
				if (Overlay != null)
				{
					Overlay.SetActive(!under.HideOverlay());
				}
				return;
			}
		}
		while (queue.Count > 0)
		{
			AbstractPopupController next = queue.Dequeue();
			if (next != null)
			{
				Show(next, true);
				return;
			}
		}
		if (Overlay != null)
		{
			Overlay.SetActive(false);
		}
	}

	private void RemoveWaiting(AbstractPopupController popup)
	{
		var remaining = new List<AbstractPopupController>(queue);
		remaining.Remove(popup);
		queue.Clear();
		foreach (AbstractPopupController p in remaining)
		{
			queue.Enqueue(p);
		}
		var under = new List<AbstractPopupController>(covered);
		if (under.Remove(popup))
		{
			covered.Clear();
			for (int i = under.Count - 1; i >= 0; i--)
			{
				covered.Push(under[i]);
			}
		}
	}

	private void Update()
	{
		// A popup destroyed directly (not through ClosePopup) frees its place.
		if (CurrentPopup == null && (covered.Count > 0 || queue.Count > 0))
		{
			ShowNext();
		}
	}
}
