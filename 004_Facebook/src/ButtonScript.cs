/*
 * Implements a sprite button driven by 2D point raycasts from touch or mouse input, in one of two
 * modes. A check button flips IsPressed on each press that hits it and raises ButtonClick at once.
 * A normal button becomes pressed on press-down, is released if the held pointer leaves every
 * masked collider, and raises ButtonClick only on a release over itself. Pressed state is shown by
 * swapping sprites, and a click sound plays when Settings.IsSoundsOn is set and mute is false.
 */
using UnityEngine;

public class ButtonScript : MonoBehaviour
{
    public SpriteRenderer imageRenderer;
    public TextMesh buttonText;

    public Sprite[] sprites;

    public LayerMask buttonMask;

    public bool isCheckButton;

    private AudioSource clickSound;

    public bool mute;

    /// <summary>
    /// Visibility is read from the image renderer only. Setting it also toggles the text object,
    /// and Update ignores all input while the button is hidden.
    /// </summary>
    public bool IsVisible
    {
        get
        {
            return imageRenderer.enabled;
        }

        set
        {
            imageRenderer.enabled = value;
            buttonText.gameObject.SetActive(value);
        }
    }

    private bool _isPressed;

    /// <summary>
    /// The setter picks sprites[1] when pressed and sprites[0] when released, so the array needs at
    /// least two entries.
    /// </summary>
    public bool IsPressed
    {
        get
        {
            return _isPressed;
        }

        set
        {
            _isPressed = value;
            if(_isPressed)
            {                
                imageRenderer.sprite = sprites[1];
            }
            else
            {
                imageRenderer.sprite = sprites[0];
            }
        }
    }

    public event ButtonClickHandler ButtonClick;

    private Camera _mainCamera;

    private RaycastHit2D _raycastHit;

    /// <summary>
    /// Caches Camera.main for the raycasts and adds an AudioSource with the "Sounds/click" clip;
    /// playOnAwake is off, so it sounds only through Play.
    /// </summary>
    void Awake()
    {
        _mainCamera = Camera.main;

        clickSound = gameObject.AddComponent<AudioSource>();
        clickSound.playOnAwake = false;
        clickSound.clip = Resources.Load<AudioClip>("Sounds/click");
    }

	// Use this for initialization
	void Start ()
    {
        // Normal buttons start released, showing sprites[0]. Check buttons keep the sprite the
        // renderer already has until their first toggle.
        if(isCheckButton == false)
        {
            IsPressed = false;
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        if(IsVisible == false)
        {
            return;
        }

        Vector2? inputPoint = null;

        if(isCheckButton == true)
        {
            if (Input.touchCount == 1 && Input.touches[0].phase == TouchPhase.Began)
            {
                inputPoint = Input.touches[0].position;
            }

            // Mouse input is checked after touch, so if both occur in one frame the mouse position
            // wins.
            if (Input.GetMouseButtonDown(0))
            {
                inputPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            }

            if (inputPoint != null)
            {
                // A zero direction makes the ray a point test at the pointer's world position,
                // limited to the buttonMask layers.
                _raycastHit = Physics2D.Raycast(_mainCamera.ScreenToWorldPoint(inputPoint.Value), Vector2.zero, Mathf.Infinity, buttonMask.value);
                if (_raycastHit.collider != null && _raycastHit.collider.gameObject == gameObject)
                {
                    if(Settings.IsSoundsOn && mute == false)
                    {
                        clickSound.Play();
                    }

                    // The state flips before the event fires, so handlers read the new state.
                    IsPressed = !IsPressed;

                    if (ButtonClick != null)
                    {
                        ButtonClick(this);
                    }
                }
            }
        }
        else
        {
            if(IsPressed == false)
            {
                if (Input.touchCount == 1 && Input.touches[0].phase == TouchPhase.Began)
                {
                    inputPoint = Input.touches[0].position;
                }

                if (Input.GetMouseButtonDown(0))
                {
                    inputPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                }

                if (inputPoint != null)
                {
                    _raycastHit = Physics2D.Raycast(_mainCamera.ScreenToWorldPoint(inputPoint.Value), Vector2.zero, Mathf.Infinity, buttonMask.value);
                    if (_raycastHit.collider != null && _raycastHit.collider.gameObject == gameObject)
                    {
                        if (Settings.IsSoundsOn && mute == false)
                        {
                            clickSound.Play();
                        }

                        // Returning here skips the held and release checks in the same frame the
                        // press begins.
                        IsPressed = true;

                        return;
                    }
                }
            }

            if(IsPressed == true)
            {
                // Only a Stationary touch counts here, so a moving touch cannot cancel the press
                // in this step.
                if (Input.touchCount == 1 && Input.touches[0].phase == TouchPhase.Stationary)
                {
                    inputPoint = Input.touches[0].position;
                }

                if (Input.GetMouseButton(0))
                {
                    inputPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                }

                if (inputPoint != null)
                {
                    _raycastHit = Physics2D.Raycast(_mainCamera.ScreenToWorldPoint(inputPoint.Value), Vector2.zero, Mathf.Infinity, buttonMask.value);
                    // The press is cancelled only when the pointer is over no masked collider at
                    // all; hovering over another button keeps this one pressed.
                    if (_raycastHit.collider == null)
                    {
                        IsPressed = false;

                        return;
                    }
                }

                // Cleared so the release check below uses only release input, not the held
                // position.
                inputPoint = null;

                if (Input.touchCount == 1 && Input.touches[0].phase == TouchPhase.Ended)
                {
                    inputPoint = Input.touches[0].position;
                }

                if (Input.GetMouseButtonUp(0))
                {
                    inputPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                }

                if (inputPoint != null)
                {
                    _raycastHit = Physics2D.Raycast(_mainCamera.ScreenToWorldPoint(inputPoint.Value), Vector2.zero, Mathf.Infinity, buttonMask.value);
                    // Click fires only if the release lands on this button; a release anywhere ends
                    // the press.
                    if (_raycastHit.collider != null && _raycastHit.collider.gameObject == gameObject)
                    {
                        if (ButtonClick != null)
                        {
                            ButtonClick(this);
                        }
                    }

                    // Any release ends the press, whether or not the click fired.
                    IsPressed = false;
                }
            }
        }
	}

    public void SetText(string text)
    {
        buttonText.text = text;
    }
}
