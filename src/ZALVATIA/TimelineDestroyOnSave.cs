using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Timeline destroy on save.
	/// </summary>
	[ExecuteInEditMode]
	[HideInInspector]
	public sealed class TimelineDestroyOnSave : MonoBehaviour
	{
		[SerializeField]
		private bool destroyOnAwake;
		/// <summary>
		/// Removes this instance.
		/// </summary>
		public void Awake()
		{
			// Deferred Destroy only works in play mode; edit mode must destroy immediately.
			if (Application.isPlaying)
				Destroy(gameObject);
			else
				DestroyImmediate(gameObject, true);
		}
	}
}
