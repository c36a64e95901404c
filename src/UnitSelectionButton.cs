using System;
using log4net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zeus;
using Zeus.Messaging;
using static Zeus.SpawnRulesData;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using CardData = Zeus.Simulation.CardData;

/// <summary>
/// Card button with Icon, FullDetail and Recharge forms. Selection, drag-begin and deselect events
/// are not raised while in Recharge.
/// </summary>
[RequireComponent( typeof(Image) )]
[RequireComponent( typeof(Button) )]
[RequireComponent( typeof(RectTransform) )]
[RequireComponent( typeof(Animator) )]
public class UnitSelectionButton : MonoBehaviour, ICardDragCanceller
{
	private static readonly ILog logger = LogManager.GetLogger( typeof(UnitSelectionButton) );
	public Transform threeDTouchLocator;
	public Image timerImage;
	public GameObject timerGroup;
	public TextMeshProUGUI costText;
	public GameObject costSection;
	public Image readinessFilter;
	public Image selectionMarker;
	public bool clickWillBe3D;

	public Sprite cardBackSprite;
	private bool cancellable;
	private bool hasSecondaryInformation;

	/// <summary>
	/// Is sent when a card is selected while the element is in full detail mode.
	/// The id of the selected card is passed.
	/// </summary>
	/// <remarks> It is null, unless it has at least one subscriber.</remarks>
	public event Action<int, UnitSelectionButton> onCardSelected;

	/// <summary>
	/// Is sent when a card is touched with enough pressure while the element is in full detail mode.
	/// The id of the selected card is passed.
	/// </summary>
	/// <remarks> It is null, unless it has at least one subscriber.</remarks>
	public event Action<int, UnitSelectionButton> onCardThreeDTouched;

	/// <summary>
	/// Is sent when a drag is begun while the card is not recharging.
	/// The id of the selected card and a reference to this button is passed.
	/// </summary>
	/// <remarks> It is null, unless it has at least one subscriber.</remarks>
	public event Action<int, UnitSelectionButton> onCardDragBegun;

	/// <summary>
	/// Is sent when a drag ends in the picture frame.
	/// The id of the dragged card is passed.
	/// </summary>
	/// <remarks> It is null, unless it has at least one subscriber.</remarks>
	public event Action<int> onCardCancelled;

	/// <summary>
	/// Is sent when the card is deselected while it is not recharging.
	/// A reference to the button is passed.
	/// </summary>
	/// <remarks> It is null, unless it has at least one subscriber.</remarks>
	public event Action<UnitSelectionButton> onCardDeselected;

	/// <summary>
	/// Is sent when the card is no longer recharging.
	/// A reference to the button is passed.
	/// </summary>
	/// <remarks> It is null, unless it has at least one subscriber.</remarks>
	public event Action<UnitSelectionButton> onRechargeEnded;

	/// <summary>
	/// Is sent when CleanUp is called, so subscribers can unsubscribe from all the card events.
	/// A reference to the button is passed.
	/// </summary>
	/// <remarks> It is null, unless it has at least one subscriber.</remarks>
	public event Action<UnitSelectionButton> onCleanUp;

	/// <summary>
	/// Is sent when the card reaches the Icon form.
	/// A reference to the button is passed.
	/// </summary>
	/// <remarks> It is null, unless it has at least one subscriber.</remarks>
	public event Action<UnitSelectionButton> onIconized;


	public enum InformationForm
	{
		/// <summary>
		/// In this state, the element displays the card icon.
		/// </summary>
		Icon,

		/// <summary>
		/// In this state, the element is fully interactible.
		/// </summary>
		FullDetail,

		/// <summary>
		/// In this state, the element displays the timer.
		/// </summary>
		Recharge
	}

	public enum AbilityType
	{
		CardAbility,
		HeroSpellAbility,
		HeroSpawnAbility
	}

	/// <summary>
	/// The type of the play that the card intends to be played.
	/// </summary>
	public AbilityType PlayableAbilityType { get; private set; }

	/// <summary>
	/// Gets which form card interface is in.
	/// </summary>
	/// <value>The form.</value>
	public InformationForm Form
	{
		get { return currentForm; }
	}

	public CardData Card { get; private set; }
	public Faction PlayerFaction { get; set; }
	public float CardDrawTime { get; private set; }
	public int CardLevel { get; private set; }
	public PlacementType PlacementType { get; private set; }

	/// <summary>
	/// If the card is a troop, it is the card id.
	/// If the card is a summon spell, or a payload spell that spawns units, it is the spawned troop id,
	/// 	else it is -1.
	/// </summary>
	public int TroopId { get; private set; }

	/// <summary>
	/// Where the spell gets spawned, raised or damaged relative to the caste position of your faction
	/// </summary>
	public Vector3 FriendlyCastlePosition { get; private set; }

	//current form
	public InformationForm currentForm { get; private set; }
	Image cardImage;
	IDesignDataLite designData;
	ClientState clientState;
	Sprite cacheSprite;
	bool isBackFacing;
	Animator cardFlipAnimator;
	CardDragHandler dragHandler;

	private void Awake( )
	{
		cardImage = GetComponent<Image>( );
		// CardDragHandler is not a required component, so dragHandler can be null.
		dragHandler = GetComponent<CardDragHandler>( );
		cardFlipAnimator = GetComponent<Animator>( );
	}

	/// <summary>
	/// Must run before SetCardInfo for spell cards and before HasEnoughElixir, which read
	/// designData and clientState.
	/// </summary>
	public void Init( IDesignDataLite data, ClientState clientState )
	{
		designData = data;
		this.clientState = clientState;
	}

	public Animator GetCardAnimator( )
	{
		return cardFlipAnimator;
	}

	public void SwitchToBack( )
	{
		// The guard stops a second call from caching the back sprite over the front one.
		if( !isBackFacing )
		{
			cacheSprite = cardImage.sprite;
			cardImage.sprite = cardBackSprite;
			isBackFacing = true;
		}
	}

	public void SwitchToFront( )
	{
		if( isBackFacing )
		{
			cardImage.sprite = cacheSprite;
			isBackFacing = false;
		}
	}

	/// <summary>
	/// Sets the info on the card. Loads the card sprite only when useImage is set.
	/// 	For hero powers (no image) the ability type is a hero spell or a hero spawn.
	/// </summary>
	public void SetCardInfo( CardData cardData, int cardLevel, bool useImage, Vector3 friendlyCastlePosition )
	{
		this.FriendlyCastlePosition = friendlyCastlePosition;
		Card = cardData;
		CardLevel = cardLevel;
		// Unscaled time, so the draw time ignores Time.timeScale.
		CardDrawTime = Time.unscaledTime;
		// Reset on every call; it stays -1 unless a case below sets it.
		TroopId = -1;

		PlacementType = cardData.PlacementRule;

		if( useImage )
		{
			// Fetched here if Awake has not cached it yet.
			if( cardImage == null )
			{
				cardImage = GetComponent<Image>( );
			}

			//get sprite from resources
			var sprite = Resources.Load<Sprite>( "Cards/" + cardData.Name.Replace( ' ', '_' ) );
			// The sprite path comes from the card name with spaces replaced, so "Fire Ball" loads
			// "Cards/Fire_Ball". A missing sprite falls back to Cards/CardFallback.
			cardImage.sprite = sprite == null ? Resources.Load<Sprite>( "Cards/CardFallback" ) : sprite;
		}

		if( costText )
		{
			costText.text = cardData.Cost.ToString( );
		}

		// Card types without a case keep TroopId at -1 and leave PlayableAbilityType as it was.
		switch( cardData.CardType )
		{
			case CardData.Type.Troop:
				TroopId = cardData.CardId;
				PlayableAbilityType = AbilityType.CardAbility;
				break;
			case CardData.Type.TargetedSpell:
				var spellData = designData.GetDatabaseEntry<SpellData>( cardData.CardId );
				if( spellData != null )
				{
					// cardLevel indexes Levels directly, so it must be a valid index.
					var levelData = spellData.Levels[cardLevel];
					var spellType = levelData.Type;

					//cards with an image are card abilities, hero powers are hero spell abilities
					AbilityType sourceType = useImage ? AbilityType.CardAbility : AbilityType.HeroSpellAbility;

					// A summon spell without an image becomes a hero spawn ability; with an image
					// it stays a card ability.
					if( spellType == typeof(SummonSpell) )
					{
						TroopId = levelData.SummonSpellData.TroopId;
						if( useImage == false )
						{
							sourceType = AbilityType.HeroSpawnAbility;
						}
					}
					else if( spellType == typeof(PayloadSpell) && Math.Abs( Card.SpawnAmount ) > 0 )
					{
						// Reached only for payload spells whose SpawnAmount is nonzero, whether
						// positive or negative.
						TroopId = levelData.PayloadSpellData.TroopId;
					}

					PlayableAbilityType = sourceType;
				}
				else
				{
					// With no spell data, PlayableAbilityType keeps its previous value.
					logger.Error( "Unable to find spell data" );
				}

				break;
		}
	}

	public void SetRechargeFillAmount( float amount )
	{
		if( timerImage )
		{
			timerImage.fillAmount = amount;
		}
	}

	public void OnDeselect( )
	{
		//revert card clicked color back
		if( cardImage )
		{
			cardImage.color = new Color( 1f, 1f, 1f, 1f );
		}

		// Raised only when there is a subscriber and the card is not recharging.
		if( onCardDeselected != null && currentForm != InformationForm.Recharge )
		{
			onCardDeselected( this );
		}
	}

	public void OnBeginDrag( )
	{
		if( onCardDragBegun != null && currentForm != InformationForm.Recharge )
		{
			onCardDragBegun( Card.Id, this );
		}

		// Only card abilities hide the card and show the timer during a drag.
		if( PlayableAbilityType == AbilityType.CardAbility )
		{
			//hide selection marker
			if( selectionMarker != null )
			{
				selectionMarker.gameObject.SetActive( false );
			}

			//show timer/cooldown group
			if( timerGroup )
			{
				timerGroup.SetActive( true );
			}
			//reset timer
			if( timerImage )
			{
				timerImage.fillAmount = 0;
			}

			cardFlipAnimator.SetBool( "Dragging", true );

			//fade card to hide it
			if( cardImage )
			{
				// Fully transparent. OnDeselect, OnClick and SetForm restore opaque white.
				cardImage.color = new Color( 0, 0, 0, 0 );
			}
		}
	}

	public void On3DTouch( )
	{
		onCardThreeDTouched?.Invoke( Card.Id, this );
	}

	public void OnClick( )
	{
		logger.Info( "Card clicked. Touch is threeD: " + clickWillBe3D );

		if( cardImage )
		{
			cardImage.color = new Color( 1f, 1f, 1f, 1f );
		}

		// A click marked as 3D touch does not select; On3DTouch raises its own event.
		if( onCardSelected != null && currentForm != InformationForm.Recharge && !clickWillBe3D )
		{
			onCardSelected( Card.Id, this );
		}
	}

	public bool AwaitingHeroPowerResponse { get; set; }

	public void HandleHeroPowerResponse( )
	{
		// The flag is cleared before the event, so handlers already see it as false.
		AwaitingHeroPowerResponse = false;

		if( onRechargeEnded != null )
		{
			onRechargeEnded( this );
		}
	}

	public void SetForm( InformationForm form )
	{
		if( cardImage == null )
		{
			logger.Error( "cardImage in " + name + " is null." );
		}

		if( cardImage != null )
		{
			cardImage.color = new Color( 1f, 1f, 1f, 1f );
		}

		//if we are switching out of recharge, send event
		if( currentForm == InformationForm.Recharge && form != InformationForm.Recharge )
		{
			// Raised before currentForm changes, so handlers still see Form as Recharge.
			if( onRechargeEnded != null )
			{
				onRechargeEnded( this );
			}
		}

		// Set before the switch, so onIconized handlers already see Icon.
		currentForm = form;

		bool dragging = false;
		// Without a drag handler, the card counts as not dragging.
		if( dragHandler != null )
		{
			dragging = dragHandler.IsDragging( );
		}

		switch( form )
		{
			case InformationForm.Icon:
				if( onIconized != null )
				{
					onIconized( this );
				}

				if( selectionMarker != null )
				{
					selectionMarker.gameObject.SetActive( false );
				}
				if( timerGroup )
				{
					timerGroup.SetActive( false );
				}

				if( cardFlipAnimator && cardFlipAnimator.enabled )
				{
					cardFlipAnimator.SetBool( "Dragging", dragging );
				}

				break;

			case InformationForm.FullDetail:
				if( selectionMarker != null )
				{
					selectionMarker.gameObject.SetActive( true );
				}
				if( timerGroup )
				{
					timerGroup.SetActive( false );
				}

				if( cardFlipAnimator && cardFlipAnimator.enabled )
				{
					cardFlipAnimator.SetBool( "Dragging", dragging );
				}

				break;

			case InformationForm.Recharge:
				if( selectionMarker != null )
				{
					selectionMarker.gameObject.SetActive( false );
				}
				if( timerGroup )
				{
					timerGroup.SetActive( true );
				}
				if( timerImage )
				{
					timerImage.fillAmount = 0;
				}

				if( cardFlipAnimator && cardFlipAnimator.enabled )
				{
					// Entering Recharge always clears Dragging, whatever the drag handler reports.
					cardFlipAnimator.SetBool( "Dragging", false );
				}

				break;
		}

		//reset scale, since card animations leave the scale not 1,1,1
		RectTransform rectTransform = GetComponent<RectTransform>( );
		rectTransform.localScale = new Vector3( 1, 1, 1 );
	}

	/// <summary>
	/// Updates the readiness depending on whether you can afford the card.
	/// </summary>
	public void UpdateReadiness( float totalCurrency )
	{
		// Example: currency 3 against cost 4 gives a ratio of 0.75, which leaves a filter fill of
		// 0.25.
		SetReadiness( totalCurrency / Card.Cost );
	}

	/// <summary>
	/// Sets the readiness of the card to be played.
	/// </summary>
	/// <param name="ratio">Fill (0.0 to 1.0).</param>
	public void SetReadiness( float ratio )
	{
		if( readinessFilter == null )
		{
			return;
		}

		// Back-facing or recharging cards show an empty filter.
		if( isBackFacing || currentForm == InformationForm.Recharge )
		{
			readinessFilter.fillAmount = 0;
		}
		else
		{
			//set fill amount to the inverse of ratio, because the circle is reversed
			float newValue = Mathf.Max( 0, 1 - ratio ); //never negative fills

			// True only on the step from a positive fill to zero. Going from 0.25 to a ratio of
			// 1.2 triggers Ready once; later updates at zero do not.
			bool fillChanged = readinessFilter.fillAmount > 0 && newValue <= 0; //record whether we are enough for the card

			readinessFilter.fillAmount = newValue;

			if( fillChanged )
			{
				PlayReadyAnimation( );
			}
		}
	}

	void PlayReadyAnimation( )
	{
		// The animator is left alone while it is disabled (see DisableAnimator) or while dragging.
		if( cardFlipAnimator.enabled && !dragHandler.IsDragging( ) )
			cardFlipAnimator.SetTrigger( "Ready" );
	}

	public void StartElixirPulsing( )
	{
		if( cardFlipAnimator.enabled && !dragHandler.IsDragging( ) )
			cardFlipAnimator.SetBool( "PulseElixirCost", true );
	}

	public void StopElixirPulsing( )
	{
		if( cardFlipAnimator.enabled && !dragHandler.IsDragging( ) )
			cardFlipAnimator.SetBool( "PulseElixirCost", false );
	}

	public void CleanUp( )
	{
		// Only raises onCleanUp; the handlers do the unsubscribing.
		if( onCleanUp != null )
		{
			onCleanUp( this );
		}
	}

	//Methods related to ICardDragCanceller
	public bool ShouldCancel( int cardId )
	{
		// Allows cancelling for every card id.
		return true;
	}

	public bool HasEnoughElixir( )
	{
		return clientState.CanAffordCard( Card.Cost );
	}

	public void DisableAnimator( )
	{
		cardFlipAnimator.enabled = false;
	}
}
