/*
 * Holds sound, music and deck-type preferences in static fields loaded from PlayerPrefs by
 * InitializeSettings; each setter stores its value and saves at once. Before InitializeSettings
 * runs, the getters return false and the enum's default value.
 */
using UnityEngine;

public static class Settings
{
		static bool _isSoundsOn = false;
		static bool _isMusicOn = false;
		static bool _initialized = false;
		static DeckType _deckType;

		public static void InitializeSettings ()
		{
				_isSoundsOn = PlayerPrefsX.GetBool("IsSoundsOn", true);
				_isMusicOn = PlayerPrefsX.GetBool("IsMusicOn", true);
				// On first run, sounds and music are on and the deck is NAPOLETANE.
				_deckType = (DeckType) PlayerPrefs.GetInt("DeckType", (int)DeckType.NAPOLETANE);
				// Lets callers such as the sound manager load settings only once.
				_initialized = true;
		}
		
		public static bool IsInitialized {
				get {
						return _initialized;
				}
		}
		
		public static bool IsSoundsOn {
				get {
						return _isSoundsOn;
				}
				set {
						_isSoundsOn = value;
						PlayerPrefsX.SetBool("IsSoundsOn", _isSoundsOn);
		                PlayerPrefs.Save ();
				}
		}
		
		public static bool IsMusicOn {
				get {
						return _isMusicOn;
				}
				set {
						_isMusicOn = value;
						PlayerPrefsX.SetBool("IsMusicOn", _isMusicOn);
						PlayerPrefs.Save ();
				}
		}
		
		public static DeckType DeckType {
				get {
						return _deckType;
				}
				set {
						_deckType = value;
						PlayerPrefs.SetInt("DeckType", (int)_deckType);
						PlayerPrefs.Save ();
				}
		}
		
}
