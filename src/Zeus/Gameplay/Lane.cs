/*
 * Makes a lane's BoxCollider respond to touch. A click (not during a drag) or the end of a drag
 * raycasts the pointer into the scene and raises onSelected with the hit point. A card dropped
 * here is forwarded as onDraggedOnto, and a press raises onLaneInitialTouch. While a card is being
 * placed, SetCardButton shows either one icon or a formation of small unit markers that follow the
 * pointer. The markers' screen offsets are computed once, and the markers are removed when the
 * card button raises its recharge-ended, clean-up or iconized events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

using Zeus.Simulation;

namespace Zeus.Gameplay
{
	/// <summary>
	/// Ensures the BoxCollider that EnableCollider and DisableCollider fetch is always present.
	/// </summary>
	[RequireComponent( typeof( BoxCollider ) )]
	public class Lane : MonoBehaviour, IPointerClickHandler, ICardDragReciever
		, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler

	{
		public event Action<Vector3> onSelected;
		public event Action<Vector3, int, UnitSelectionButton.AbilityType> onDraggedOnto;
		public event Action<Lane, PointerEventData> onLaneInitialTouch;

		public void OnCardDragged( Vector3 worldPos, int cardId, UnitSelectionButton.AbilityType playableAbilityType )
		{
			if ( onDraggedOnto != null )
			{
				onDraggedOnto( worldPos, cardId, playableAbilityType );
			}
		}

		/// <summary>
		/// Fetches and caches the collider on first use; Unity's overloaded ! also treats a
		/// destroyed component as missing.
		/// </summary>
		public void EnableCollider()
		{
			if ( !collider )
			{
				collider = GetComponent<BoxCollider>();
			}

			collider.enabled = true;
		}

		public void DisableCollider()
		{
			if ( !collider )
			{
				collider = GetComponent<BoxCollider>();
			}

			collider.enabled = false;
		}

		#region drag handling
		/// <summary>
		/// While this is set, OnPointerClick does nothing; OnEndDrag clears it.
		/// </summary>
		public void OnBeginDrag( PointerEventData eventData )
		{
			dragging = true;
		}

		public void OnDrag( PointerEventData eventData )
		{
			if ( icon != null )
			{
				SetDraggedPosition( eventData );
			}
			else
			{
				SetDraggedPositionForMarkers ( eventData );
			}
		}

        /// <summary>
        /// Destroys the single-card icon, but leaves markers for the button's events to clear. The
        /// ray from the main camera may hit whichever collider it meets first, not only this lane.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (icon != null)
            {
                Destroy(icon);
                icon = null;
            }

            Vector3 pos = new Vector3(eventData.position.x, eventData.position.y, 1 );

            RaycastHit hit = new RaycastHit();

            Ray ray = Camera.main.ScreenPointToRay(pos);

            if (Physics.Raycast( ray, out hit))
            {
                if (onSelected != null)
                {
                    onSelected(hit.point);
                }
            }

            dragging = false;
        }
		#endregion

		#region click behaviour
		public void OnPointerClick( PointerEventData eventData )
		{
			if ( !dragging )
			{
				if ( icon != null )
				{
					Destroy( icon );
					icon = null;
				}

				Vector3 pos = new Vector3(eventData.position.x, eventData.position.y, 1 );

				RaycastHit hit = new RaycastHit();
				Ray ray = Camera.main.ScreenPointToRay( pos );

                if (Physics.Raycast( ray, out hit ))
				{
					if ( onSelected != null )
					{
						onSelected( hit.point );
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Passes the lane itself so a listener shared by several lanes knows which one was
		/// touched.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
			if (onLaneInitialTouch != null)
			{
				onLaneInitialTouch(this, eventData);
			}
		}

		#region MarkerLogic

		/// <summary>
		/// Troops get one marker per spawned unit, towers get one, and any other card type gets a
		/// single icon at native size. The card is positioned at once so it does not appear at the
		/// origin for a frame. With a null parent, only the event subscriptions happen.
		/// </summary>
		public void SetCardButton(UnitSelectionButton button, Transform parentTransform, PointerEventData eventData, Messaging.Faction playerFaction)
		{
            button.onRechargeEnded += ClearMarkers;
			button.onCleanUp += ClearMarkers;
            button.onIconized += ClearMarkers;

			if ( icon != null )
			{
				Destroy( icon );
				icon = null;
			}

            if( parentTransform == null )
            {
                return;
            }

			if ( button.Card.CardType == CardData.Type.Troop )
			{
				CreateMarkersForSelectedCard ( parentTransform, button, button.Card.SpawnAmount, playerFaction );
			}
			else if ( button.Card.CardType == CardData.Type.Tower )
			{
				CreateMarkersForSelectedCard ( parentTransform, button, 1, playerFaction );	
			}
			else
			{
				icon = new GameObject( "icon" );
				icon.transform.SetParent( parentTransform, false );
				icon.transform.SetAsLastSibling();

				Image image = icon.AddComponent<Image>();
				image.raycastTarget = false;
				image.sprite = button.GetComponent<Image>().sprite;
				image.SetNativeSize();
			}

			if ( icon == null )
			{
				SetDraggedPositionForMarkers ( eventData );
			}
			else
			{
				SetDraggedPosition( eventData );
			}
		}

		/// <summary>
		/// Moves the icon to the screen position of the world point under the pointer.
		/// </summary>
		void SetDraggedPosition( PointerEventData data )
		{
			RectTransform rt = icon.GetComponent<RectTransform>();

			Vector3 globalMousePos = Camera.main.WorldToScreenPoint ( data.pointerCurrentRaycast.worldPosition );
			rt.position = globalMousePos;
		}

		/// <summary>
		/// markers and markerOffsets are index-aligned, so marker i sits at the pointer plus offset
		/// i.
		/// </summary>
		void SetDraggedPositionForMarkers( PointerEventData data )
		{
			Vector3 globalMousePos = new Vector3( data.position.x, data.position.y );

			for ( int i = 0; i < markers.Count; i++ )
			{
				RectTransform rt = markers[i].GetComponent<RectTransform>();
					
				rt.position = globalMousePos + markerOffsets[i];
			}
		}

		/// <summary>
		/// Destroys markers from the end so RemoveAt never shifts an index that has not been
		/// visited yet.
		/// </summary>
		void ClearMarkers( UnitSelectionButton button )
		{
            button.onRechargeEnded -= ClearMarkers;
            button.onCleanUp -= ClearMarkers;
            button.onIconized -= ClearMarkers;

			markerOffsets.Clear();

			for ( int i = markers.Count-1; i >= 0; i-- )
			{
				GameObject val = markers[i];

				Destroy ( val );
				markers.RemoveAt ( i );
			}
		}

		/// <summary>
		/// Each offset is the screen distance between a formation grid position and grid origin,
		/// both projected through the main camera. Example: origin at (400,300) and a unit at
		/// (430,310) gives (30,10). For a Player2 button the X is negated, giving (-30,10).
		/// </summary>
		void CreateMarkersForSelectedCard( Transform parentTransform, UnitSelectionButton cardSelectionButton, int quantity, Messaging.Faction playerFaction )
		{
			//base offset from player
			Vector3 worldOrigin = MapHelper.GridToWorldPosition( GridVector.zero, false );
			Vector3 mappedOrigin = Camera.main.WorldToScreenPoint( worldOrigin );

			GridVector[] standardPositions = PositioningHelper.GenerateStandardPositions( GridVector.zero, quantity, ( playerFaction == Messaging.Faction.Player2 ) );

			// create icons and calculate offsets
			for ( int i = 0; i < standardPositions.Length; i++ )
			{
				//create icon
				GameObject val = new GameObject( "unitIcon" );
				val.transform.SetParent( parentTransform, false );
				val.transform.SetAsLastSibling();

				Image image = val.AddComponent<Image>();
				image.raycastTarget = false;
				image.sprite = cardSelectionButton.GetComponent<Image>().sprite;

                var rect = image.GetComponent<RectTransform>();
                rect.sizeDelta = new Vector2( 30, 30 );

				markers.Add ( val );

				//calculate offset
				Vector3 worldUnit = MapHelper.GridToWorldPosition( standardPositions[i], false );
				Vector3 mappedUnit = Camera.main.WorldToScreenPoint( worldUnit );

				Vector3 offset = mappedUnit - mappedOrigin;

				if ( cardSelectionButton.PlayerFaction == Messaging.Faction.Player2 )
				{
					offset.x *= -1;
				}

				markerOffsets.Add ( offset );
			}
		}
		#endregion
		
		BoxCollider collider;

		bool dragging;

		GameObject icon;

		/// <summary>
		/// Every marker created here is destroyed only by ClearMarkers.
		/// </summary>
		List<GameObject> markers = new List<GameObject>();
		List<Vector3> markerOffsets = new List<Vector3>();
	}
}
