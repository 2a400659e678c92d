/*
 * Captures one card's state at construction, together with a score for the move. The state is its
 * orientation, parent deck, pre-drag local position and sorting order, rotation and draggability.
 * These captured values can't be set from outside; only groupId can be assigned later.
 */
using UnityEngine;

public class LastMove
{
	private CardScript 	_card;
	private Orientation kOrientation;
	private DeckScript	kParentDeck;
	private Vector3  	kLocalPosition;
	private Vector3  	kEulerAngles;
	private bool  	kIsDraggable;
	private int  	kOrderInDeck;
	private int _groupId;
	private int _score;

	
	/// <summary>
	/// Position and sorting order come from the card's drag-initial values, so they reflect where
	/// the card sat before dragging; eulerAngles is read from the transform at construction time.
	/// </summary>
	public LastMove(CardScript card, int moveScore)
	{
		_card = card;
		orientation = card.CurrentOrientation;
		parentDeck = card.parentDeck;
		localPosition = card.DragInitialLocalPosition;
		eulerAngles = card.gameObject.transform.eulerAngles;
		isDraggable = card.IsDraggable ;
		orderInDeck = card.DragInitialSortingOrder;
		score = moveScore;
	}
	
	public CardScript card {
		get {
			return _card;
		}
	}
	
	public Orientation orientation {
		get {
			return this.kOrientation;
		}
		private set {
			this.kOrientation = value;
		}
	}
	
	public DeckScript parentDeck {
		get {
			return this.kParentDeck;
		}
		private set {
			this.kParentDeck = value;
		}
	}
	
	public Vector3 localPosition {
		get {
			return this.kLocalPosition;
		}
		private set {
			this.kLocalPosition = value;
		}
	}
	
	public Vector3 eulerAngles {
		get {
			return this.kEulerAngles;
		}
		private set {
			this.kEulerAngles = value;
		}
	}
	
	public bool isDraggable {
		get {
			return this.kIsDraggable;
		}
		private set {
			this.kIsDraggable = value;
		}
	}
	
	public int orderInDeck {
		get {
			return this.kOrderInDeck;
		}
		private set {
			this.kOrderInDeck = value;
		}
	}
	
	/// <summary>
	/// The constructor does not set this, so it stays 0 until assigned.
	/// </summary>
	public int groupId {
		get {
			return _groupId;
		}
		set {
			_groupId = value;
		}
	}
	
	public int score {
		get {
			return _score;
		}
		private set {
			this._score = value;
		}
	}
}
