using System;
using System.Collections.Generic;

namespace FBC.Core
{
	/// <summary>
	/// Keeps the callbacks of requests in flight under string keys, so an answer that comes back
	/// by name finds its callback.
	/// </summary>
	internal class ActionManager
	{
		private readonly Dictionary<string,Action<FBCrossResult>> actions = new Dictionary<string, Action<FBCrossResult>> ();
		private int lastKey;

		public string PushAction(Action<FBCrossResult> action)
		{
			lastKey++;
			string key = lastKey.ToString ();
			actions.Add (key, action);
			return key;
		}

		/// <summary>
		/// Takes the action out; null when no action is kept under the key.
		/// </summary>
		public Action<FBCrossResult> PopAction(string key)
		{
			Action<FBCrossResult> action;
			if(key == null || !actions.TryGetValue (key, out action))	return null;

			actions.Remove (key);
			return action;
		}
	}
}
