/*
 * Wraps one player's entry in a list: an id, plus a name and avatar that read and write the
 * assigned Text and Image directly rather than keeping their own copy.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerItemScript : MonoBehaviour {

    [SerializeField]
    private Image avatarImage;

    [SerializeField]
    private Text playerNameText;

    public int GiocatoreId { get; set; }

    public string PlayerName {
        get {
            return playerNameText.text;
        } set {
            playerNameText.text = value;
        }
    }

    public Sprite Avatar {
        get {
            return avatarImage.sprite;
        }
        set {
            avatarImage.sprite = value;
        }
    }
}
