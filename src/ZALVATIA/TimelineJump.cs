using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Timeline jump.
	/// </summary>
	[RequireComponent(typeof(TimelineThread))]
	public sealed class TimelineJump : MonoBehaviour
	{
		/// <summary>
		/// Jump type.
		/// </summary>
		public enum JumpType
		{
			/// <summary>
			/// Backward.
			/// </summary>
			Backward,
			/// <summary>
			/// Forward.
			/// </summary>
			Forward
		}


		/// <summary>
		/// The jump type.
		/// </summary>
		public JumpType jumpType = JumpType.Backward;

		/// <summary>
		/// Not serialized, so it returns to -1 after every load or domain reload.
		/// </summary>
		[System.NonSerialized]
		public int jumpIndex = -1;

		/// <summary>
		/// The repeat count.
		/// </summary>
		public int repeatCount = 0;

		[SerializeField, HideInInspector]
		private string jumpDataComponentType = null;
		private Component jumpDataComponent = null;

		/// <summary>
		/// Gets the jump data component.
		/// </summary>
		public Component JumpDataComponent
		{
			get
			{
				// Resolved from the stored type name on first access and cached; a destroyed
				// component compares equal to null and is looked up again.
				if (jumpDataComponent == null && !string.IsNullOrEmpty(jumpDataComponentType))
				{
					jumpDataComponent = GetComponent(System.Type.GetType(jumpDataComponentType));
				}
				return jumpDataComponent;
			}
		}
		/// <summary>
		/// Gets or sets the type of the jump data component.
		/// </summary>
		/// <value>The type of the jump data component.</value>
		public string JumpDataComponentType
		{
			get { return jumpDataComponentType; }
			// Setting the name resolves the component at once; null clears both.
			set { jumpDataComponentType = value; jumpDataComponent = value != null ? GetComponent(System.Type.GetType(value)) : null; }
		}

		private void OnDestroy()
		{
			jumpDataComponent = null;
		}

	}
}
