/*
 * Base for the clan feed rows: it holds the chat message, an error callback and the animator
 * triggers. Awake seeds a placeholder message stamped with the current server time, and a callback
 * that does nothing, so Update and the buttons work before Init. Update redraws the relative time
 * every frame. Subclasses call the base Init first, then override rendering, UpdateMessage,
 * IsValid and the animations.
 */
using System;
using log4net;
using TMPro;
using UnityEngine;
using TimeSpan = System.TimeSpan;

public abstract class ClanFeedEntry : MonoBehaviour
{
	public ResponseMetaChatMsgStruct Message;

	protected Action<string> ShowErrMessageCallback;

	public TextMeshProUGUI TimeLabel;

	public Animator MessageAnimator;

	void Awake()
	{
		Message = new ResponseMetaChatMsgStruct { TimeStamp = new ServerTime(ProfileManager.Instance.GetServerTime()) };
		ShowErrMessageCallback = s => { };
	}

	void Update()
	{
		if (Message != null && Message.TimeStamp != null)
		{
			TimeSpan ts = Message.TimeStamp.SpanFromServer();
			// Under one minute shows the "now" string; anything older shows the "time ago" string
			// filled by MakeTimeForChat.
			TimeLabel.text = ts.TotalMinutes < 1 ? LocalisationManager.Instance.LookupString("home.timer.now") : LocalisationManager.Instance.LookupString("social.clans.time.ago", LocalisationManager.Instance.MakeTimeForChat(ts));
		}
		else
		{
			Logger.ErrorFormat("Timestamp not initialized in chat !");
		}
	}

	public virtual ClanFeedEntry Init(ResponseMetaChatMsgStruct m, Action<string> ShowErrMessageCallback)
	{
		gameObject.SetActive(true);
		Message = m;
		this.ShowErrMessageCallback = ShowErrMessageCallback;

		return this;
	}

	public virtual ClanFeedEntry UpdateMessage(ResponseMetaChatMsgStruct m)
	{
		Message = m;
		return this;
	}

	/// <summary>
	/// By default an entry never expires.
	/// </summary>
	public virtual bool IsValid()
	{
		return true;
	}

	public virtual void PlayCreationAnimation()
	{
		if (MessageAnimator != null)
		{
			MessageAnimator.SetTrigger("ShowMessage");
		}
	}

	public virtual void PlayHideAnimation()
	{
		if (MessageAnimator != null)
		{
			MessageAnimator.SetTrigger("HideMessage");
		}
	}

	public virtual void Deactivate()
	{
		gameObject.SetActive(false);
	}

	public virtual void GoToExitAnimationState()
	{
		// Unlike the two methods above, this has no null check on MessageAnimator.
		MessageAnimator.SetTrigger("Exit");
	}

	private static readonly ILog Logger = LogManager.GetLogger(typeof(ClansManager));
}
