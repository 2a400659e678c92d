/*
 * Caches integer player values from PlayerPrefs in memory under the keys given to Initialize, lets
 * callers read and change them, and writes them all back on Save. Initialize must run first,
 * because the other methods use the dictionary it creates.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerDataManagerScript : MonoBehaviour
{
		private static PlayerDataManagerScript _singleton;
		private Dictionary<string, int> _playerData;
		
		public static PlayerDataManagerScript singleton {
				get {
						if (_singleton == null) {
								GameObject managerObject = new GameObject ();
								_singleton = managerObject.AddComponent<PlayerDataManagerScript> ();
								managerObject.name = ("PlayerDataManagerScriptSingleton");
						}
		
						return _singleton;
				}
		}
		
		/// <summary>
		/// A second call discards unsaved in-memory changes and reloads; a key missing from the
		/// prefs starts at 0.
		/// </summary>
		public void Initialize (params string[] keys)
		{
				_playerData = new Dictionary<string, int> ();

				foreach (string k in keys) {
						_playerData [k] = PlayerPrefs.GetInt (k, 0);
				}
		}
		
		public int GetValue (string key)
		{
				if (_playerData.ContainsKey (key)) {
						return _playerData [key];
				} else {
						return 0;
				}
		}
		
		/// <summary>
		/// A key not passed to Initialize is ignored here and in IncrementValue, and GetValue reads
		/// it as 0.
		/// </summary>
		public void SetValue (string key, int value)
		{
				if (_playerData.ContainsKey (key)) {
						_playerData [key] = value;
				}
		}
		
		public void IncrementValue (string key, int increment)
		{
				if (_playerData.ContainsKey (key)) {
						_playerData [key] = _playerData [key] + increment;
				}
		}
		
		public void Save ()
		{
		foreach(string k in _playerData.Keys)
		{
			PlayerPrefs.SetInt(k, _playerData[k]);
		}
		
		PlayerPrefs.Save ();
		}
}
