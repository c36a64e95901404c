/*
 * Groups the UI references of one quest notification so they can be assigned in the inspector,
 * plus three hidden floats for progress values.
 */
using System;
using UnityEngine;
using TMPro;

/// <summary>
/// Quest notification data, serialized in the inspector.
/// </summary>
[Serializable]
public class QuestNotificaton {
	public GameObject notificationObject;

	public TextMeshProUGUI titleText;
	public TextMeshProUGUI progressText;
	public ProgressBar progressBar;
	public ParticleSystem particles;

	public ProgressCompleteData onProgressComplete;



	/// <summary>
	/// These stay public and serializable but are hidden from the inspector.
	/// </summary>
	[HideInInspector]
	public float previousProgress;
	[HideInInspector]
	public float targetProgress;

	[HideInInspector]
	public float targetAmount;
}
