using System.Collections;
using UnityEngine;
using Zeus.UI;

namespace Tutorial
{
	/// <summary>
	/// Base class for all tutorial steps that will run on the Frontend/Nav Bar
	/// </summary>
	public abstract class FrontendTutorialStep : TutorialStep
	{
		protected UIManager uiManager;

		protected WaitForEndOfFrame waitTimer = new WaitForEndOfFrame();

		// Poisition to offset the Pointer to steer clear of the Nav Bar
		protected readonly Vector3 NavBarOffset = new Vector3(-0.53f, 0f);

		protected TutorialPointer pointerInstance { get; private set; }

		public override IEnumerator Execute(System.Action earlyComplete)
		{
			// Waits at frame end until a UIManager exists; uiManager is needed before
			// WaitForScreen.
			while (uiManager == null)
			{
				uiManager = FindObjectOfType<UIManager>();
				yield return waitTimer;
			}
		}

		protected void CreatePointer()
		{
			// Any pointer already in the scene is reused before a new one is instantiated from
			// pointerPrefab.
			if (pointerInstance == null)
			{
				pointerInstance = FindObjectOfType<TutorialPointer>();
				if (pointerInstance == null)
				{
					pointerInstance = Instantiate(pointerPrefab);
				}

				pointerInstance.ScaleTo(TutorialPointer.CommonScales.Frontend);
			}
		}

		public void PointAt(MonoBehaviour point, TutorialPointer.States facing, Vector3 position = new Vector3())
		{
			if (point == null) return;
			PointAt(point.transform, facing, position);
		}

		public void PointAt(Transform point, TutorialPointer.States facing, Vector3 position = new Vector3())
		{
			if (point == null) return;
			CreatePointer();
			// Scale is reapplied on every call, not only when the pointer is created.
			pointerInstance.ScaleTo(TutorialPointer.CommonScales.Frontend);
			pointerInstance.StartTapAnimation(point, facing, position);
		}

		/// <summary>
		/// This will wait for given screen to load
		/// </summary>
		protected virtual IEnumerator WaitForScreen(string screenName)
		{
			// Polls at frame end until the named screen is current, with no time limit.
			while (uiManager.currentScreen != screenName)
			{
				yield return waitTimer;
			}
		}

		public void Release()
		{
			// Requires a pointer; a pointer found in the scene is destroyed as well.
			Object.Destroy(pointerInstance.gameObject);
			pointerInstance = null;
		}
	}
}
