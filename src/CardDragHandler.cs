using UnityEngine;
using UnityEngine.EventSystems;
using Zeus;
using Zeus.Simulation;
using Zeus.Simulation.Data;

/// <summary>
/// Lets a hand card (UnitSelectionButton) be dragged onto the battlefield: while dragging the card is marked as
/// such; on release the point under the pointer is ray-tested against the lanes' colliders and the lane hit
/// (an ICardDragReciever) is told the card was dragged onto it (as the hero power's card, a hero spell).
/// </summary>
[RequireComponent(typeof(UnitSelectionButton))]
public class CardDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	private ClientState clientState;
	private IDesignDataLite designData;
	private UnitSelectionButton button;
	private bool dragging;

	private void Awake()
	{
		button = GetComponent<UnitSelectionButton>();
	}

	public void Init(ClientState state, IDesignDataLite data)
	{
		clientState = state;
		designData = data;
	}

	public bool IsDragging()
	{
		return dragging;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		dragging = button != null && button.Card != null;
	}

	public void OnDrag(PointerEventData eventData)
	{
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (!dragging)
		{
			return;
		}
		dragging = false;

		int cardId = button.Card.Id;

		Camera camera = Camera.main;
		if (camera == null || eventData == null)
		{
			return;
		}
		RaycastHit hit;
		if (Physics.Raycast(camera.ScreenPointToRay(eventData.position), out hit))
		{
			ICardDragReciever reciever = hit.collider.GetComponent<ICardDragReciever>();
			if (reciever != null)
			{
				reciever.OnCardDragged(hit.point, cardId, button.PlayableAbilityType);
			}
		}
	}

	/// <summary>The nearest component of type T on the object or its parents.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
		{
			return null;
		}
		T comp = go.GetComponent<T>();
		if (comp != null)
		{
			return comp;
		}
		Transform t = go.transform.parent;
		while (t != null && comp == null)
		{
			comp = t.gameObject.GetComponent<T>();
			t = t.parent;
		}
		return comp;
	}
}
