/*
 * Runs the bridge intro. BringIn hides both bridge objects and their optional top and bottom
 * anchors, and posts the intro sound. After startDelay seconds it re-enables the bridges and plays
 * the intro state on this object's Animator. The two OnBringIn handlers each show one anchor and
 * spawn a dust effect at that anchor's origin; their float argument is ignored. ShowBridges shows
 * the bridges without animation.
 */
using UnityEngine;
using Zeus.Particles;

namespace Zeus.Views
{
	public class BridgeView : MonoBehaviour
	{
		[SerializeField] private GameObject               topBridge;
		[SerializeField] private GameObject               bottomBridge;
		[SerializeField] private GameObject               bridgeDustPrefab;
		[SerializeField] private Transform                bridgeTop;
		[SerializeField] private Transform                bridgeBottom;

		[SerializeField] private string                   animationId = "Bridges_Intro";

		[Header("SFX")]
		[SerializeField] private string                   sfxId = "gameintro";

		public void BringIn(float startDelay)
		{
			//hides the bridges for the animation
			topBridge.SetActive(false);
			bottomBridge.SetActive(false);

            if (bridgeTop != null)
            {
                bridgeTop.gameObject.SetActive(false);
            }

            if (bridgeBottom != null)
            {
                bridgeBottom.gameObject.SetActive(false);
            }

			if (!string.IsNullOrEmpty(sfxId))
			{
				Fabric.EventManager.Instance.PostEvent(sfxId);
			}

			// nameof keeps the method name string in step with renames. Invoke waits in scaled
			// time.
			Invoke(nameof(PlayAnimation), startDelay);
		}

		public void OnBringInFirstBridge(float dummy)
		{
			if (bridgeTop != null)
			{
				bridgeTop.gameObject.SetActive(true);

				GameObject bridgeDust = Instantiate(bridgeDustPrefab);
				bridgeDust.transform.SetParent(bridgeTop);
				// The dust is parented first and then reset to the anchor's origin at unit scale,
				// so it sits exactly on the anchor whatever its spawn position was.
				bridgeDust.transform.localPosition = Vector3.zero;
				bridgeDust.transform.localScale = Vector3.one;
			}
		}

		public void OnBringInSecondBridge(float dummy)
		{
			if (bridgeBottom != null)
			{
				bridgeBottom.gameObject.SetActive(true);

				GameObject bridgeDust = Instantiate(bridgeDustPrefab);
				bridgeDust.transform.SetParent(bridgeBottom);
				bridgeDust.transform.localPosition = Vector3.zero;
				bridgeDust.transform.localScale = Vector3.one;
			}
		}

		private void PlayAnimation()
		{
			topBridge.SetActive(true);
			bottomBridge.SetActive(true);

			Animator myAnim = GetComponent<Animator>();
			// Without an Animator the bridges still appear, just with no intro animation.
			if (myAnim != null)
			{
				myAnim.Play(animationId);
			}
		}

		public void ShowBridges()
		{
			topBridge.SetActive(true);
			bottomBridge.SetActive(true);
		}
	}
}
