using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Timeline object reference.
	/// </summary>
	[RequireComponent(typeof(TimelineThread))]
	[ExecuteInEditMode]
	public sealed partial class TimelineObjectReference : MonoBehaviour
	{
		[HideInInspector, SerializeField]
		private string objectReferencePath = null;
		[HideInInspector, SerializeField]
		private GameObject objectReference = null;
		[HideInInspector, SerializeField]
		private GameObject objectInstance = null;

		private GameObject objectReferenceProxy = null;
		public bool pathReference = false;
		public bool inheritLayer = false;

		/// <summary>
		/// Gets or sets the object path.
		/// </summary>
		/// <value>The object path.</value>
		public string ObjectReferencePath
		{
			get { return objectReferencePath; }
			set { objectReferencePath = value; }
		}

		/// <summary>
		/// Gets or sets the object.
		/// </summary>
		/// <value>The object.</value>
		public GameObject ObjectReference
		{
			get { return objectReference; }
			set { objectReference = value; }
		}

		/// <summary>
		/// Gets or sets the proxy reference object.
		/// </summary>
		/// <value>The object reference proxy.</value>
		public GameObject ObjectReferenceProxy
		{
			get { return objectReferenceProxy; }
			set { objectReferenceProxy = value; }
		}

		/// <summary>
		/// Gets the object instance.
		/// </summary>
		/// <value>The object instance.</value>
		public GameObject ObjectInstance
		{
			get { return objectInstance; }
		}

		private void OnEnable()
		{
			TimelineThread timelineThread = gameObject.GetComponent<TimelineThread>();
			if (timelineThread)
			{
				timelineThread.timelineObjectReference = this;
			}
		}

		/// <summary>
		/// Called when the time line is playing back, creates a clone of the object reference.
		/// </summary>
		public void OnEnableReference()
		{
#if UNITY_EDITOR
			if (Application.isPlaying)
#endif
			{
				OnEnableReferencePlayMode();
			}
		}

		private void InstantiateReference(GameObject objRef)
		{
			if (objRef != null && objectInstance == null)
			{
				objectInstance = Helper.InstantiateDisabled(objRef, null);
				if (objectInstance != null)
				{
					objectInstance.name = objRef.name;

					Transform t = objectInstance.transform;
					t.parent = transform;

					if (inheritLayer)
					{
						Helper.SetLayer(objectInstance, this.gameObject.layer, true);
					}

					objectInstance.SetActive(true);
					t.position = transform.position;
					t.rotation = transform.rotation;

					TimelineController controller = objectInstance.GetComponent<TimelineController>();
					if (controller)
					{
						TimelineThread ownerThread = this.gameObject.GetComponent<TimelineThread>();
						if (ownerThread)
						{
							TimelineController ownerController = ownerThread.controllerObject;
							if (ownerController)
							{
								controller.CopyDelegates(ownerController);
								controller.GetTimeModifierComponent().parentTimeModifier = ownerThread;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Called when the time line is playing back, destroys the clone object reference.
		/// </summary>
		public void OnDisableReference()
		{
			if (objectInstance != null)
			{
				if (Application.isPlaying)
					Destroy(objectInstance);
				else
					DestroyImmediate(objectInstance, true);
				objectInstance = null;
			}
		}

		/// <summary>
		/// Refreshs the object instance.
		/// </summary>
		public void RefreshObjectInstance()
		{
			if (objectInstance != null)
			{
				if (Application.isPlaying)
					Destroy(objectInstance);
				else
					DestroyImmediate(objectInstance, true);
				objectInstance = null;
			}
			OnEnableReference();
		}
	}
}
