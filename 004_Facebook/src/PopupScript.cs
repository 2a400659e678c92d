/*
 * Shows a single modal popup per scene with a title, a message and up to three buttons. Instance
 * finds the scene's PopupScript on first use and caches it in a static field; when none exists it
 * logs an error and returns null. ShowPopup rewires every button on each call, and ClosePopup only
 * hides the modal panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PopupScript : MonoBehaviour
{
	public Text titleText;
	public Text messageText;
	public Button leftButton;
	public Button centralButton;
	public Button rightButton;
	public GameObject modalPanelObject;

	UnityAction backButtonCallback;

	/// <summary>
	/// Shared by all callers. A destroyed Unity object compares as false, so Instance searches the
	/// scene again after the cached popup is gone.
	/// </summary>
	static PopupScript singleton;

	
		#region singleton
		public static PopupScript Instance()
		{
			if (!singleton)
			{
				singleton = FindObjectOfType(typeof(PopupScript)) as PopupScript;
				if (!singleton)
					Debug.LogError("Missing GameObject with PopupScript in this scene!");
			}

			return singleton;
		}
		#endregion

	public void SetButtonSprites(Sprite buttonSprite)
	{
		// One sprite is applied to all three buttons.
		leftButton.GetComponent<Image>().sprite = buttonSprite;
        centralButton.GetComponent<Image>().sprite = buttonSprite;
        rightButton.GetComponent<Image>().sprite = buttonSprite;
    }

	public void ShowPopup(string message, string title, string leftButtonText, string centralButtonText, string rightButtonText, UnityAction leftButtonCallback, UnityAction centralButtonCallback, UnityAction rightButtonCallback)
	{

        modalPanelObject.SetActive(true);

        // Old listeners are removed first, or they would pile up and fire together with the new
        // ones. A null callback hides the button and ignores its text; otherwise the caller's
        // callback runs first, then ClosePopup, in the order they were added.
        leftButton.onClick.RemoveAllListeners();
        if (leftButtonCallback != null) {
            leftButton.gameObject.SetActive(true);
            leftButton.GetComponentInChildren<Text>().text = leftButtonText;
            leftButton.onClick.AddListener(leftButtonCallback);
            leftButton.onClick.AddListener(ClosePopup);
        }
        else {
            leftButton.gameObject.SetActive(false);
        }


        centralButton.onClick.RemoveAllListeners();
        if (centralButtonCallback != null) {
            centralButton.gameObject.SetActive(true);
            centralButton.GetComponentInChildren<Text>().text = centralButtonText;
            centralButton.onClick.AddListener(centralButtonCallback);
            centralButton.onClick.AddListener(ClosePopup);
        }
        else {
            centralButton.gameObject.SetActive(false);
        }


        rightButton.onClick.RemoveAllListeners();
        if (rightButtonCallback != null) {
            rightButton.gameObject.SetActive(true);
            rightButton.GetComponentInChildren<Text>().text = rightButtonText;
            rightButton.onClick.AddListener(rightButtonCallback);
            rightButton.onClick.AddListener(ClosePopup);
        }
        else {
            rightButton.gameObject.SetActive(false);
        }

        titleText.text = title;
        messageText.text = message;
    }

	public void ClosePopup()
	{
		modalPanelObject.SetActive(false);
	}

}
