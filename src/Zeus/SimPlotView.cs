/*
 * Unity view for a plot: it forwards pointer clicks and card drops as events tagged with its Id,
 * ties its depth to its height every physics step, and ticks the obstacle passed to Init. Init
 * must run before the first FixedUpdate, because FixedUpdate calls obstacle.Update without a null
 * check.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Zeus.Simulation;

namespace Zeus
{
	[RequireComponent(typeof(BoxCollider))]
	public class SimPlotView : MonoBehaviour, IPointerClickHandler, ICardDragReciever
	{
		public event Action<int> onSelected;

		public int Id { get; set; }

		private BoxCollider collider;
		private SimObstacleLite obstacle;

		public event Action<int, int> onDraggedOnto;

		public void Init(SimObstacleLite obstacle)
		{
			this.obstacle = obstacle;
		}

		// Use this for initialization
		private void Start()
		{
			collider = GetComponent<BoxCollider>();
		}

		private void FixedUpdate()
		{
			Vector3 pos = transform.position;
			// Copying y into z keeps depth tied to vertical position, so the plot's z always
			// tracks its y.
			pos.z = pos.y;
			transform.position = pos;

			obstacle.Update();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (onSelected != null)
			{
				onSelected(Id);
			}
		}

		public void OnCardDragged(Vector3 worldPos, int cardId, UnitSelectionButton.AbilityType playableAbilityType)
		{
			if (onDraggedOnto != null)
			{
				onDraggedOnto(Id, cardId);
			}
		}

		public void EnableCollider()
		{
			// These methods can be called before Start has cached the collider, so it is fetched
			// on demand.
			if (!collider)
			{
				collider = GetComponent<BoxCollider>();
			}

			collider.enabled = true;
		}

		public void DisableCollider()
		{
			if (!collider)
			{
				collider = GetComponent<BoxCollider>();
			}

			collider.enabled = false;
		}
	}
}
