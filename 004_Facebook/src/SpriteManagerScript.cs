/*
 * Exposes inspector-assigned sprite arrays for card suits, backs and avatars through a static
 * reference set in Awake, which stays null until this component has awoken.
 */
using UnityEngine;

public class SpriteManagerScript : MonoBehaviour
{
		public static SpriteManagerScript singleton;
		
		public Sprite[] JollySprites;
		public Sprite[] HeartsSprites;
		public Sprite[] DiamondsSprites;
		public Sprite[] ClubsSprites;
		public Sprite[] SpadesSprites;
		public Sprite[] RedBacksideSprites;
		public Sprite[] BlueBacksideSprites;
		public Sprite[] CoppeSprites;
		public Sprite[] DenariSprites;
		public Sprite[] BastoniSprites;
		public Sprite[] SpadeSprites;
		public Sprite[] BacksideSprites;

		public Sprite[]	avatars;
		
		void Awake ()
		{
				singleton = this;
		}
}
