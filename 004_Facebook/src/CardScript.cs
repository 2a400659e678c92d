/*
 * A Unity component for one playing card: it holds the suit and value, picks face and back sprites
 * from the sprite manager, and animates itself. Each frame, Update runs one routine chosen by the
 * State setter. That routine either moves the card toward another deck and fires a completion
 * callback, slides it by a local offset, or, while idle, wobbles it and turns counted releases
 * into tap or double-tap events. TouchBegan records drag start values that UndoDrag and tap
 * detection read. MoveToDeck changes deck membership before the animation starts, and the new deck
 * re-sorts when the card arrives.
 */
using System.Collections;
using UnityEngine;
using CardGames.AI.Common;
using System;

public class CardScript : MonoBehaviour, ICard
{
	#region ICard implementation
	
	/// <summary>
	/// These public fields back the explicit ICard properties below, so the interface and the Unity
	/// inspector read and write the same values.
	/// </summary>
	public int Id;
	public SuitType Suit;
	public int Value;

	int ICard.Id {
		get { return Id; }
		set { Id = value; }
	}

	SuitType ICard.Suit {
		get { return Suit; }
		set { Suit = value; }
	}

	int ICard.Value {
		get { return Value; }
		set { Value = value; }
	}

	public int Value2 { get; set; }

	/// <summary>
	/// Stored in the typed parentDeck field; the as cast turns a value that is not a DeckScript
	/// into null.
	/// </summary>
	public object ParentDeck { 
		get {
			return parentDeck;
		}
		set {
			parentDeck = value as DeckScript;
		}
	}

	#endregion

	#region Properties

	#region Internal
	/// <summary>
	/// Double tap interval, in seconds.
	/// </summary>
	[HideInInspector]
	public float doubleTapDelay = 0.15f;
	/// <summary>
	/// Deck that holds this card, null if none.
	/// </summary>
	[HideInInspector]
	public DeckScript parentDeck;
	/// <summary>
	/// Represents the current state of the card.
	/// A card can be <code>highlighted</code> if it has been selected by the player and it's waiting for another selection to be effected or not.
	/// </summary>
	[HideInInspector]
	public bool IsSelected;
	/// <summary>
	/// Can the player drag this card or not?
	/// </summary>
	public bool IsDraggable;
	/// <summary>
	/// Is this card dragging?
	/// </summary>
	[HideInInspector]
	public bool isDragging;
	/// <summary>
	/// Default movement speed, restored when the card becomes idle.
	/// </summary>
	[HideInInspector]
	public float defaultMovementSpeed;
	/// <summary>
	/// Speed during movements.
	/// </summary>
	public float movementSpeed = 10.0f;
	/// <summary>
	/// Speed during shiftings.
	/// </summary>
	public float shiftSpeed = 30.0f;

	#endregion

	#region Config

	/// <summary>
	/// Card selection sprite.
	/// </summary>
	public SpriteRenderer selection;
	/// <summary>
	/// Card shadow sprite.
	/// </summary>
	public SpriteRenderer shadow;

	#endregion
	#endregion

	#region Delegates

	/// <summary>
	/// Triggered when a card is tapped.
	/// </summary>
	public Action<CardScript> onCardTappedAction;
	/// <summary>
	/// Triggered when a card is double tapped.
	/// </summary>
	public Action<CardScript> onCardDoubleTappedAction;

	#endregion

	#region Private Fields

	private Sprite backsideSprite, frontsideSprite;
	private Orientation _orientation;
	private SpriteRenderer _renderer;
	private Animator _animator;
	private Transform _transform;
	private Vector3 startPosition, destinationPosition;
	private Vector3 startEulerAngles, destinationEulerAngles;
	private Vector3 startLocalPosition, destinationLocalPosition;
	/// <summary>
	/// Extra rotation added to the deck's angles when a move ends, kept from the last MoveToDeck
	/// call.
	/// </summary>
	private Vector3? _localEulerAngles;
	/// <summary>
	/// Hashes of the two flip states that TurnHorizontal and TurnVertical play on the animator.
	/// </summary>
	private int horizontalTurnHash = Animator.StringToHash("Base Layer.HorizontalTurn");
	private int verticalTurnHash = Animator.StringToHash("Base Layer.VerticalTurn");
	/// <summary>
	/// Is this card vibrating.
	/// </summary>
	public bool isVibrating;
	/// <summary>
	/// The vibration direction.
	/// </summary>
	private short _vibrationDirection;
	/// <summary>
	/// Vibration speed... used to make the card vibrate.
	/// </summary>
	public float vibrationSpeed = 20.0f;
	/// <summary>
	/// The max angle of vibration.
	/// </summary>
	public float vibrationMaxAngle = 2.0f;
	/// <summary>
	/// The vibration angle.
	/// </summary>
	private float vibrationAmount = 0;
	/// <summary>
	/// Runs once when a MoveToDeck animation arrives, then is cleared.
	/// </summary>
	private Action callback;
	/// <summary>
	/// Shared by moving and shifting: the time the current animation started and the distance it
	/// covers.
	/// </summary>
	private float startTime, journeyLength;
	/// <summary>
	/// Null until TouchBegan records them; while null, the DragInitial properties fall back to the
	/// card's current values.
	/// </summary>
	private Vector3? dragInitialPosition;
	private Vector3? dragInitialLocalPosition;
	private int? dragInitialSortingOrder;
	/// <summary>
	/// Per-frame routine picked by the State setter and run by Update.
	/// </summary>
	private VoidDelegate UpdateDelegate;
	private CardState _currentState;
	private bool _isEnabled;

	#endregion

	#region Internals

	/// <summary>
	/// Card state.
	/// </summary>
	public CardState State {
		get { return _currentState; }
		// Each assignment swaps the per-frame routine, even when the state does not change.
		// Entering IDLE also restores movementSpeed, which undoes any cardSpeed given to
		// MoveToDeck.
		set {
			_currentState = value;
			switch(_currentState) {
			case CardState.IDLE:
				movementSpeed = defaultMovementSpeed;
				UpdateDelegate = UpdateIdle;
				break;
			case CardState.MOVING:
				UpdateDelegate = UpdateMoving;				
				break;
			case CardState.SHIFTING:
				UpdateDelegate = UpdateShifting;
				break;
			}
		}
	}
	/// <summary>
	/// Card enabled.
	/// </summary>
	public bool IsEnabled {
		get { return _isEnabled; }
		// The tint changes only while the front side shows. An enabled card is white; a disabled
		// card is grey in a playable deck and white elsewhere. While the back side shows, the
		// color stays as it was.
		set {
			_isEnabled = value;
			if(CurrentOrientation == Orientation.FRONSIDE) {
				if(_isEnabled) {
					_renderer.color = Color.white;
				} else {
					if(parentDeck != null && parentDeck.IsPlayable) {
						_renderer.color = Color.grey;
					}
					else {
						_renderer.color = Color.white;
					}
				}
			}
		}
	}
	/// <summary>
	/// Card orientation.
	/// </summary>
	public Orientation CurrentOrientation {
		get {
			return _orientation;
		}
		// Swapping the renderer's sprite here also undoes Hide and shows the sprites set by
		// SetCard or CloneFromCard.
		set {
			_orientation = value;
			switch(_orientation) {
			case Orientation.BACKSIDE :
				_renderer.sprite = backsideSprite;
				break;
			case Orientation.FRONSIDE :
				_renderer.sprite = frontsideSprite;
				break;
			}
		}
	}
	/// <summary>
	/// Card selected?
	/// </summary>
	public bool IsHighlighted {
		// The highlight is the selection sprite's visibility and is separate from the IsSelected
		// flag.
		get { return selection.enabled; }
		set { selection.enabled = value; }
	}
	/// <summary>
	/// Order in player hand.
	/// </summary>
	public int OrderInDeck {
		get { return _renderer.sortingOrder; }
		// The selection sprite shares the card's order and the shadow sits one below so it draws
		// beneath the card; for example, order 5 puts the shadow at 4.
		set {			
			_renderer.sortingOrder = value;
			selection.sortingOrder = value;
			shadow.sortingOrder = value - 1;
		}
	}
	/// <summary>
	/// Is on top of the deck?
	/// </summary>
	public bool IsOnTopOfDeck {
		// True when this card's sorting order equals the highest order in its deck.
		get { return OrderInDeck == parentDeck.MaxOrderInDeck; }
	}
	/// <summary>
	/// Gets the color of the suit.
	/// </summary>
	/// <value>The color of the suit.</value>
	public SuitColorType SuitColor {
		get {
			// Only diamonds and hearts are red; every other suit, JOLLY included, counts as black.
			if(Suit == SuitType.DIAMONDS_DENARI || Suit == SuitType.HEARTS_COPPE)
				return SuitColorType.RED;
			else
				return SuitColorType.BLACK;
		}
	}
	/// <summary>
	/// World position
	/// </summary>
	/// <value>World position.</value>
	public Vector3 WorldPosition {
		get { return _transform.position; }
	}
	public Vector3 DragInitialPosition {
		// Each DragInitial property returns the value recorded at touch start, or the current
		// value if nothing was recorded.
		get { return dragInitialPosition.HasValue ? dragInitialPosition.Value : _transform.position; }
	}
	public Vector3 DragInitialLocalPosition {
		get { return dragInitialLocalPosition.HasValue ? dragInitialLocalPosition.Value : _transform.localPosition; }
	}
	public int DragInitialSortingOrder {
		get { return dragInitialSortingOrder.HasValue ? dragInitialSortingOrder.Value : OrderInDeck; }
	}

	#endregion

	void Awake()
	{
		_transform = GetComponent<Transform>();
		_renderer = GetComponent<SpriteRenderer>();
		_animator = GetComponent<Animator>();
		
		destinationPosition = _transform.position;
		
		// This must be captured before State is set to IDLE, because the IDLE setter copies it
		// into movementSpeed; in the other order, movementSpeed would take whatever
		// defaultMovementSpeed held.
		defaultMovementSpeed = movementSpeed;
		
		lastTouchTime = Time.time;
		
		#region Default settings
		
		State = CardState.IDLE;
		IsEnabled = false;
		
		// The shadow starts hidden.
		shadow.enabled = false;
		
		#endregion
	}

	void Update()
	{
		if(UpdateDelegate != null)
			UpdateDelegate();
	}

	/// <summary>
	/// A move clears selection and highlight on every frame. Progress is elapsed time times speed
	/// over the total distance. For example, speed 10 over a distance of 5 gives half the path
	/// after 0.25 s; Lerp clamps the fraction at 1, so the card lands exactly on the target after
	/// 0.5 s.
	/// </summary>
	void UpdateMoving()
	{				
		if(IsSelected)
			IsSelected = false;
		
		if(IsHighlighted)
			IsHighlighted = false;
		
		float distCovered = (Time.time - startTime) * movementSpeed;				
		float fracJourney = distCovered / journeyLength;
		
		if(destinationPosition != _transform.position)
		{
			_transform.position = Vector3.Lerp(startPosition, destinationPosition, fracJourney);
		}
		
		// Rotation is interpolated only when the move has a spin; otherwise the angles set in
		// MoveToDeck stay.
		if(startEulerAngles != destinationEulerAngles)
		{
			_transform.eulerAngles = Vector3.Lerp(startEulerAngles, destinationEulerAngles, fracJourney);
		}
		
		// On arrival, the angles snap to the target, the deck re-sorts its cards and the state
		// returns to IDLE. A zero-length move arrives on its first frame.
		if(_transform.position == destinationPosition)
		{
			_transform.eulerAngles = destinationEulerAngles;
			
			if(parentDeck != null)
				parentDeck.Sort();
			
			State = CardState.IDLE;
			
			if(callback != null)
			{
				// The callback is cleared before it runs, so it fires once; it runs after the state
				// is IDLE, so it may start a new move with its own callback.
				Action finished = callback;
				callback = null;
				finished();
			}
		}
	}

	/// <summary>
	/// Uses the same timing as a move, but on the local position at shiftSpeed, and ends in IDLE
	/// with no sort, callback or selection change. For example, a shift of length 1 at speed 30
	/// takes about 0.033 s.
	/// </summary>
	void UpdateShifting()
	{
		float distCovered = (Time.time - startTime) * shiftSpeed;
		float fracJourney = distCovered / journeyLength;
		
		if(_transform.localPosition != destinationLocalPosition)
		{
			_transform.localPosition = Vector3.Lerp(startLocalPosition, destinationLocalPosition, fracJourney);
		}
		
		if(_transform.localPosition == destinationLocalPosition)
			State = CardState.IDLE;
	}

	void UpdateIdle()
	{		
		// The z angle swings between plus and minus vibrationMaxAngle at vibrationSpeed degrees
		// per second. With 20 and 2, it rises from 0 to 2 in 0.1 s, then takes 0.2 s to reach -2,
		// and so on; direction 0 rises and 1 falls.
		if(isVibrating)
		{
			if(_vibrationDirection == 0)
			{
				vibrationAmount += vibrationSpeed * Time.deltaTime;				
				_transform.localEulerAngles = Vector3.forward * vibrationAmount;
				
				if(vibrationAmount >= vibrationMaxAngle)
				{
					_vibrationDirection = 1;
				}
			}
			else
			{
				vibrationAmount -= vibrationSpeed * Time.deltaTime;
				_transform.localEulerAngles = Vector3.forward * vibrationAmount;
				
				if(vibrationAmount <= -vibrationMaxAngle)
				{
					_vibrationDirection = 0;
				}
			}
		}
		
		// Touches are resolved only while idle. Releases are counted until doubleTapDelay passes
		// with no new one: two or more become a double tap, one a tap. An event fires only if the
		// card is back where the touch began, so a drag is not reported; with no recorded spot,
		// the nullable comparison is false. The count resets either way.
		if(touchCount > 0)
		{
			if(Time.time - lastTouchTime > doubleTapDelay)
			{
				if(_transform.position == dragInitialPosition)
				{
					if(touchCount > 1)
						DoubleTapped();
					else
						Tapped();
				}
				
				touchCount = 0;
			}
		}
	}

	/// <summary>
	/// With no argument, each SetDragInitial method records the card's current value.
	/// </summary>
	public void SetDragInitialPosition(Vector3? position = null)
	{
		if(position != null)
			dragInitialPosition = position.Value;
		else
			dragInitialPosition = _transform.position;
	}

	public void SetDragInitialLocalPosition(Vector3? position = null)
	{
		if(position != null)
			dragInitialLocalPosition = position.Value;
		else
			dragInitialLocalPosition = _transform.localPosition;
	}

	public void SetDragInitialSortingOrder(int? order = null)
	{
		if(order != null)
			dragInitialSortingOrder = order.Value;
		else
			dragInitialSortingOrder = OrderInDeck;
	}

	public Sprite GetFrontsideSprite()
	{
		return frontsideSprite;
	}

	public Sprite GetBacksideSprite()
	{
		return backsideSprite;
	}

	/// <summary>
	/// A tap is ignored when the deck is not playable, the card is not idle or it is disabled;
	/// otherwise any tap handler receives this card. DoubleTapped applies the same checks.
	/// </summary>
	public void Tapped()
	{
		if(parentDeck != null && !parentDeck.IsPlayable)
			return;

		if(State != CardState.IDLE)
			return;
		
		if(IsEnabled == false)
			return;
		
		if(onCardTappedAction != null)
			onCardTappedAction(this);
	}

	public void DoubleTapped()
	{
		if(parentDeck != null && !parentDeck.IsPlayable)
			return;

		if(State != CardState.IDLE)
			return;

		if(IsEnabled == false)
			return;
		
		if(onCardDoubleTappedAction != null)
			onCardDoubleTappedAction(this);
	}

	/// <summary>
	/// Release counter and time of the last release, read by UpdateIdle to tell taps from double
	/// taps.
	/// </summary>
	float lastTouchTime;int touchCount;
	/// <summary>
	/// A touch that begins while the card is dragging counts as a release instead. Otherwise, the
	/// current position, local position and sorting order are recorded for UndoDrag and tap
	/// detection.
	/// </summary>
	public void TouchBegan()
	{
		if(parentDeck != null && !parentDeck.IsPlayable)
			return;

		if(isDragging)
		{
			TouchEnded();
			return;
		}
		
		SetDragInitialPosition();
		
		SetDragInitialLocalPosition();
		
		SetDragInitialSortingOrder();
	}

	/// <summary>
	/// This only counts the release; UpdateIdle resolves it later.
	/// </summary>
	public void TouchEnded()
	{
		if(parentDeck != null && !parentDeck.IsPlayable)
			return;
		
		touchCount++;
		lastTouchTime = Time.time;
	}

	/// <summary>
	/// The deck type picks Neapolitan or French face art for each suit; JOLLY uses one set for
	/// both.
	/// </summary>
	public void SetCard(DeckType deckType, SuitType suit, int value, BacksideColor backsideColor, BacksideType backsideType, Orientation orientation)
	{
		Suit = suit;
		Value = value;
		
		Sprite[] frontsideSprites=null;
		Sprite[] backsideSprites=null;
		
		switch(suit)
		{
		case SuitType.CLUBS_BASTONI :
			if(deckType == DeckType.NAPOLETANE)
				frontsideSprites = SpriteManagerScript.singleton.BastoniSprites;
			else
				frontsideSprites = SpriteManagerScript.singleton.ClubsSprites;
			break;
		case SuitType.HEARTS_COPPE :
			if(deckType == DeckType.NAPOLETANE)
				frontsideSprites = SpriteManagerScript.singleton.CoppeSprites;
			else
				frontsideSprites = SpriteManagerScript.singleton.HeartsSprites;
			break;
		case SuitType.DIAMONDS_DENARI :
			if(deckType == DeckType.NAPOLETANE)
				frontsideSprites = SpriteManagerScript.singleton.DenariSprites;
			else
				frontsideSprites = SpriteManagerScript.singleton.DiamondsSprites;
			break;
		case SuitType.SPADES_SPADE :
			if(deckType == DeckType.NAPOLETANE)
				frontsideSprites = SpriteManagerScript.singleton.SpadeSprites;
			else
				frontsideSprites = SpriteManagerScript.singleton.SpadesSprites;
			break;
		case SuitType.JOLLY :
			frontsideSprites = SpriteManagerScript.singleton.JollySprites;
			break;
		}
		
		// Values are 1-based: value 1 takes the first sprite in the suit's array. A suit with no
		// set leaves the face empty.
		if(frontsideSprites!=null)
			frontsideSprite = frontsideSprites[value-1];
		else
			frontsideSprite = null;
		
		// Neapolitan decks use one back set whatever the color; other decks pick a set by color.
		// In both cases, the backside type's enum number indexes the set.
		if(deckType == DeckType.NAPOLETANE)
			backsideSprites = SpriteManagerScript.singleton.BacksideSprites;
		else
		{
			switch(backsideColor)
			{
			case BacksideColor.RED:
				backsideSprites = SpriteManagerScript.singleton.RedBacksideSprites;
				break;
			case BacksideColor.BLUE:
				backsideSprites = SpriteManagerScript.singleton.BlueBacksideSprites;
				break;
			}
		}
		
		if(backsideSprites!=null)
			backsideSprite = backsideSprites[(int)backsideType];
		else
			backsideSprite = null;

		// Shows the chosen sprite on the renderer.
		CurrentOrientation = orientation;
	}

	/// <summary>
	/// The callback and extra angles are stored at once; everything else is read after the delay,
	/// so the path starts from wherever the card is then. The card joins the destination deck's
	/// list before it moves, and UpdateMoving runs the animation.
	/// </summary>
	public IEnumerator MoveToDeck(DeckScript destinationDeck, float rotation = 0, float delay = 0, Vector3? localPosition = null, Vector3? localEulerAngles = null, float cardSpeed = -1, Action finalCallback = null)
	{
		callback = finalCallback;
		_localEulerAngles = localEulerAngles;
		
		yield return new WaitForSeconds(delay);
		
		// The default of -1 keeps the current speed; any other value holds until the card returns
		// to IDLE.
		if(cardSpeed > -1)
		{
			movementSpeed = cardSpeed;
		}
		
		startTime = Time.time;
		startPosition = _transform.position;
		startEulerAngles = _transform.eulerAngles;
		destinationPosition = destinationDeck.gameObject.transform.position + (localPosition==null ? Vector3.zero : localPosition.Value);
		
		// A nonzero rotation offsets the start angle around z, so the card turns into the deck's
		// angles during the move: with 90, a card at 0 starts the lerp at 90. With zero, the card
		// snaps to the deck's angles and does not turn.
		if(rotation!=0)
		{
			destinationEulerAngles = destinationDeck.transform.eulerAngles;
			startEulerAngles += rotation * Vector3.forward;
		}
		else
		{
			_transform.eulerAngles = destinationDeck.transform.eulerAngles;
			destinationEulerAngles = _transform.eulerAngles;
			startEulerAngles = destinationEulerAngles;
		}
		
		if(_localEulerAngles != null)
		{
			destinationEulerAngles += _localEulerAngles.Value;
		}
		
		if(parentDeck != null)
			parentDeck.RemoveCard(this);
		
		destinationDeck.AddCard(this);
		
		// The distance is measured after the delay from the current position, so the speed-based
		// timing in UpdateMoving matches the real path.
		journeyLength = Vector3.Distance(_transform.position, destinationPosition);
		
		State = CardState.MOVING;
	}

	/// <summary>
	/// Instant variant: it changes decks, places the card at once, sorts the deck and goes IDLE
	/// with no animation or callback.
	/// </summary>
	public void MoveToDeck(DeckScript destinationDeck, Vector3 localPosition)
	{
		if(parentDeck != null)
			parentDeck.RemoveCard(this);
		
		destinationDeck.AddCard(this);
		
		_transform.localPosition = localPosition;
		
		_transform.eulerAngles = destinationDeck.gameObject.transform.eulerAngles;
		
		destinationDeck.Sort();
		
		State = CardState.IDLE;
	}

	/// <summary>
	/// Plays the flip animation after the delay; any other direction does nothing.
	/// </summary>
	public void Turn(TurnDirection direction, float delay = 0)
	{
		switch(direction)
		{
		case TurnDirection.HORIZONTAL:
			StartCoroutine(TurnHorizontal(delay));
			break;
		case TurnDirection.VERTICAL:
			StartCoroutine(TurnVertical(delay));
			break;
		}
	}

	/// <summary>
	/// Starts a local offset animation from the current local position.
	/// </summary>
	public void Shift(Vector3 shiftValue)
	{
		startTime = Time.time;
		startLocalPosition = _transform.localPosition;
		destinationLocalPosition = _transform.localPosition + shiftValue;
		journeyLength = Vector3.Distance(startLocalPosition, destinationLocalPosition);
		
		State = CardState.SHIFTING;
	}

	/// <summary>
	/// The vector is subtracted, so a movement of (1,0,0) moves the card one unit toward negative
	/// x.
	/// </summary>
	public void Move(Vector3 movement)
	{
		_transform.position -= movement;
	}

	/// <summary>
	/// The card leaves the deck and falls under physics. It draws on top at order 1000, loses its
	/// collider and gets a random spin whose sign Range(0, 2) picks, since that call yields 0 or 1.
	/// With lateralForce, it also gets a random sideways push plus upForce. StopDrop runs after 3
	/// s.
	/// </summary>
	public void DropOut(bool lateralForce = false, float upForce = 100)
	{
		IsSelected = false;
		IsHighlighted = false;
		
		parentDeck.RemoveCard(this);		
		Invoke("StopDrop",3f);		
		
		_renderer.sortingOrder = 1000;		
		
		collider2D.enabled = false;
		rigidbody2D.isKinematic = false;
		
		float[] torque = new float[] { UnityEngine.Random.Range(-13f,-8f), UnityEngine.Random.Range(8f,13f) };		
		int selected = UnityEngine.Random.Range(0, 2);		
		rigidbody2D.AddTorque(torque[selected], ForceMode2D.Impulse);
		
		if(lateralForce)
		{
			float[] lateralForces = new float[] { UnityEngine.Random.Range(-250f,-100f), UnityEngine.Random.Range(100f,250f) };			
			selected = UnityEngine.Random.Range(0, 2);			
			rigidbody2D.AddForce(new Vector2(lateralForces[selected], upForce), ForceMode2D.Impulse);
		}
	}

	/// <summary>
	/// Cancelling first means a direct call also drops the pending timed call; the collider and
	/// kinematic body then return.
	/// </summary>
	public void StopDrop()
	{
		CancelInvoke("StopDrop");
		
		collider2D.enabled = true;
		rigidbody2D.isKinematic = true;
	}

	/// <summary>
	/// The sprite stays cleared until CurrentOrientation is set again.
	/// </summary>
	public void Hide()
	{
		_renderer.sprite = null;
	}

	/// <summary>
	/// Restores the position and sorting order recorded at touch start; if nothing was recorded, it
	/// does nothing.
	/// </summary>
	public void UndoDrag()
	{
		if(dragInitialPosition != null)
		{
			_transform.position = dragInitialPosition.Value;
			
			OrderInDeck = dragInitialSortingOrder.Value;
		}
	}

	/// <summary>
	/// Sprites are copied before the orientation is set, so the renderer shows the copied face.
	/// Orientation comes before IsEnabled because the tint depends on it, and setting State picks
	/// the matching per-frame routine. Drag data, parent deck and vibration are not copied.
	/// </summary>
	public void CloneFromCard(CardScript cardToClone)
	{
		// Takes the other card's place; this card keeps its own Transform.
		_transform.position = cardToClone.gameObject.transform.position;
		
		Suit = cardToClone.Suit;
		Value = cardToClone.Value;
		IsSelected = cardToClone.IsSelected;
		movementSpeed = cardToClone.movementSpeed;
		shiftSpeed = cardToClone.shiftSpeed;
		onCardTappedAction = cardToClone.onCardTappedAction;
		onCardDoubleTappedAction = cardToClone.onCardDoubleTappedAction;
		backsideSprite = cardToClone.backsideSprite;
		frontsideSprite = cardToClone.frontsideSprite;
		
		CurrentOrientation = cardToClone._orientation;
		State = cardToClone._currentState;		
		IsEnabled = cardToClone.IsEnabled;		
		IsHighlighted = cardToClone.IsHighlighted;		
		OrderInDeck = cardToClone.OrderInDeck;
	}

	/// <summary>
	/// Flips the shown face between the two sprites.
	/// </summary>
	void ChangeOrientation()
	{
		if(CurrentOrientation == Orientation.BACKSIDE)
			CurrentOrientation = Orientation.FRONSIDE;
		else
			CurrentOrientation = Orientation.BACKSIDE;
	}

	IEnumerator TurnHorizontal(float delay)
	{
		yield return new WaitForSeconds(delay);
		_animator.Play(horizontalTurnHash);
	}

	IEnumerator TurnVertical(float delay)
	{
		yield return new WaitForSeconds(delay);
		_animator.Play(verticalTurnHash);
	}
}
