/*
 * Shows the button's first child as a badge only when the tutorial is complete and at least one
 * achievement is ready to collect.
 */
using System.Collections;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

public class AchievementButtonController : MonoBehaviour
{
	private GameObject notificationBadge;

	private Button button;

	private void Start()
	{
		this.notificationBadge = base.gameObject.transform.GetChild(0).gameObject;
		base.StartCoroutine(this.DelaySetBadgeState());
	}

	public void SetBadgeState()
	{
		if (this.notificationBadge != null)
		{
			bool active = !TutorialController.TutorialNotComplete(MonoSingletonAuto<ProfileManager>.Instance.GetProfile()) & AchievementManager.Instance.CountAchievementsReadyToCollect() > 0;
			this.notificationBadge.SetActive(active);
		}
	}

	private IEnumerator DelaySetBadgeState()
	{
		// Yielding null puts the first badge check one frame after Start.
		yield return null;
		this.SetBadgeState();
		yield break;
	}
}
