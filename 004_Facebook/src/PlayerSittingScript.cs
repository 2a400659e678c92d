/*
 * Shows one player's seat: an avatar sprite, name and position texts, and a selection object whose
 * active state is the selected flag.
 */
using UnityEngine;

public class PlayerSittingScript : MonoBehaviour
{
		public SpriteRenderer	avatarSprite;

		public GameObject 		selection;
		public TextMesh 		playerNameText;
		public TextMesh 		playerPositionText;

		public bool IsSelected {
			get {
				return (selection.activeInHierarchy);
			}
			set {
				selection.SetActive (value);
			}
		}
		
		public void SetText (string text, string position)
		{
			// The name goes through GameHelper.ResolveTextSize with 16, while the position is
			// shown as given.
			playerNameText.text = GameHelper.ResolveTextSize (text, 16);
			playerPositionText.text = position;
		}
		
		public void SetPosition (string position)
		{
			playerPositionText.text = position;
		}
		
		public void SetAvatar (Sprite avatar)
		{
			avatarSprite.sprite = avatar;
		}
}
