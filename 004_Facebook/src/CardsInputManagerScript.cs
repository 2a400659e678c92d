/*
 * Turns mouse or single-touch input into card drag events each frame while IsInputEnabled is set.
 * A press gathers the distinct cards under the pointer, sorted top first. Holding reports the
 * displacement since the last frame. Release notifies the top card and listeners, then empties the
 * list. The three phases share startPos and draggingCards and are checked one after another within
 * one frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handlers get the sorted cards and a world position, except OnTouchMoving, which gets a
/// displacement instead.
/// </summary>
public delegate void CardsInputHandler(List<CardScript> cards, Vector3 position);

public class CardsInputManagerScript : MonoBehaviour {
    public bool IsInputEnabled;
    public LayerMask cardMask;
    private Camera _mainCamera;
    /// <summary>
    /// Null until the first press; after each move it holds the last pointer world point, so move
    /// offsets are per-frame deltas.
    /// </summary>
    private Vector3? startPos;
    private List<CardScript> draggingCards;

    public event CardsInputHandler OnTouchBegan;
    public event CardsInputHandler OnTouchMoving;
    public event CardsInputHandler OnTouchEnded;

    public float doubleTapDelay = .15f;

    void Awake() {
        _mainCamera = Camera.main;
        draggingCards = new List<CardScript>();
    }

    // Update is called once per frame
    void Update() {
        if (!this.IsInputEnabled)
            return;
        this.CheckInput();
    }

    private void CheckInput() {
        #region Touch Began

        // These are separate ifs, so on the press frame the moving branch also runs, but its
        // offset is zero and it raises nothing.
        if (Input.GetMouseButtonDown(0) || (Input.touchCount == 1 && Input.touches[0].phase == TouchPhase.Began)) {
            if (Input.GetMouseButtonDown(0)) {
                this.startPos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
            } else {
                this.startPos = _mainCamera.ScreenToWorldPoint(new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, 0f));
            }

            // A zero direction and distance make this return every collider in cardMask
            // overlapping the point; a press on empty space leaves the list untouched.
            RaycastHit2D[] hits = Physics2D.RaycastAll(this.startPos.Value, Vector2.zero, 0f, cardMask);
            if (hits != null && hits.Length > 0) {
                draggingCards.Clear();

                foreach (var hit in hits) {
                    CardScript card = hit.collider.gameObject.GetComponent<CardScript>();

                    if (draggingCards.Contains(card) == false) {
                        card.doubleTapDelay = doubleTapDelay;
                        draggingCards.Add(card);
                    }
                }

                // Sorting descending puts the highest OrderInDeck at index 0, the only card given
                // TouchBegan and TouchEnded.
                draggingCards.Sort(CardComparer);
                draggingCards[0].TouchBegan();

                if (OnTouchBegan != null) {
                    OnTouchBegan(draggingCards, startPos.Value);
                }
            }
        }

        #endregion
        #region Touch Moving

        if (Input.GetMouseButton(0) || (Input.touchCount == 1 && Input.touches[0].phase == TouchPhase.Moved)) {
            if (draggingCards != null && draggingCards.Count > 0) {
                Vector3 offset;

                if (Input.GetMouseButton(0)) {
                    // Offset is previous minus current, so it points against the motion: moving
                    // from (2,1) to (3,1) gives (-1,0).
                    offset = this.startPos.HasValue ? this.startPos.Value - _mainCamera.ScreenToWorldPoint(Input.mousePosition) : Vector3.zero;
                } else {
                    offset = this.startPos.HasValue ? this.startPos.Value - _mainCamera.ScreenToWorldPoint(new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, 0f)) : Vector3.zero;
                }

                // Only x and y are tested, so a still pointer raises no event.
                if (offset.x != 0 || offset.y != 0) {
                    if (OnTouchMoving != null) {
                        OnTouchMoving(draggingCards, offset);
                    }

                    if (Input.GetMouseButton(0)) {
                        this.startPos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
                    } else {
                        this.startPos = _mainCamera.ScreenToWorldPoint(new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, 0f));
                    }
                }
            }
        }

        #endregion
        #region Touch Ended

        if (Input.GetMouseButtonUp(0) || (Input.touchCount == 1 && Input.touches[0].phase == TouchPhase.Ended)) {
            Vector3? pos = null;

            if (Input.GetMouseButtonUp(0)) {
                pos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
            } else {
                pos = _mainCamera.ScreenToWorldPoint(new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, 0f));
            }

            if (draggingCards != null && draggingCards.Count > 0) {
                draggingCards[0].TouchEnded();

                if (OnTouchEnded != null) {
                    OnTouchEnded(draggingCards, pos.Value);
                }

                // Clearing ends the drag, so later held frames raise no move events.
                draggingCards.Clear();
            }
        }

        #endregion
    }

    private int CardComparer(CardScript x, CardScript y) {
        if (x.OrderInDeck == y.OrderInDeck) {
            return 0;
        } else if (x.OrderInDeck > y.OrderInDeck) {
            // Descending order: comparing OrderInDeck 5 with 3 returns -1, so the 5 card sorts
            // first.
            return -1;
        } else {
            return 1;
        }
    }
}
