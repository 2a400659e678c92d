/*
 * Plays named sound effects through a lazily created singleton. On first access it loads settings
 * if needed and adds one AudioSource per clip in the Resources "Sounds" folder, keyed by clip
 * name. Playback is skipped while sounds are off in Settings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundsManagerScript : MonoBehaviour
{
		static Dictionary<string, AudioSource> sounds;
		private static SoundsManagerScript _singleton;
		
		public static SoundsManagerScript singleton {
				get {
						if (_singleton == null) {
								GameObject managerObject = new GameObject ();
								_singleton = managerObject.AddComponent<SoundsManagerScript> ();
								managerObject.name = ("SoundsManagerSingleton");
								
								if (!Settings.IsInitialized) {
										Settings.InitializeSettings ();
								}
								
								AudioClip[] audioClips = Resources.LoadAll<AudioClip> ("Sounds");
						
								sounds = new Dictionary<string, AudioSource> ();
						
								foreach (AudioClip clip in audioClips) {
										AudioSource src = _singleton.gameObject.AddComponent<AudioSource> ();
										src.clip = clip;
								
										// Two clips with the same name would make Add throw.
										sounds.Add (clip.name, src);
								}
						}
		
						return _singleton;
				}
		}
		
		public void PlaySound (string soundName, float delay = 0.0f)
		{
				if (Settings.IsSoundsOn) {
						// A delay of exactly zero plays at once; any other value waits that many
						// seconds in a coroutine on this object.
						if (delay == 0.0f) {
								sounds [soundName].Play ();
						} else {
								StartCoroutine (PlayWithDelay (soundName, delay));
						}
				}
		}
		
		IEnumerator PlayWithDelay (string soundName, float delay)
		{
				yield return new WaitForSeconds (delay);
				sounds [soundName].Play ();
		}

		public void StopSound (string soundName)
		{
				// StopSound does not check Settings, so it stops a playing clip even when sounds
				// are off.
				if (sounds [soundName].isPlaying) {
						sounds [soundName].Stop ();
				}
		}
}
