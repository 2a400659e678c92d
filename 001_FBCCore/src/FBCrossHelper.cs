using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FBC.Core
{
	/// <summary>
	/// Lives on the GameObject named FBCross.helperGameObjectName, kept across scene loads. It runs
	/// the Graph requests as WWW coroutines and shows the login and dialog pages in the device's web
	/// view, whose answers come back by the message names FBCross's constants give.
	/// </summary>
	internal class FBCrossHelper : MonoBehaviour
	{
		private static FBCrossHelper instance;

		internal static FBCrossHelper Instance
		{
			get
			{
				if(instance == null)
				{
					GameObject helperObject = new GameObject (FBCross.helperGameObjectName);
					instance = helperObject.AddComponent<FBCrossHelper> ();
					DontDestroyOnLoad (helperObject);
				}

				return instance;
			}
		}

		internal void Request(string url, bool post, byte[] byteData, string callBackKey, int timeOut)
		{
			StartCoroutine (RequestCoroutine (url, post, byteData, callBackKey, timeOut));
		}

		internal void OpenWebView(string url, string redirectUri, string messageName, string callBackKey)
		{
			StartCoroutine (WebViewCoroutine (url, redirectUri, messageName, callBackKey));
		}

		/// <summary>
		/// Reports success with the text, or with the body as Base64 when the answer is an image.
		/// </summary>
		private IEnumerator RequestCoroutine(string url, bool post, byte[] byteData, string callBackKey, int timeOut)
		{
			WWW www;

			if(byteData != null)
			{
				WWWForm form = new WWWForm ();
				form.AddBinaryData ("source", byteData, "photo.png", "image/png");
				www = new WWW (url, form);
			}
			else if(post)
			{
				www = new WWW (url, new byte[0], new Dictionary<string, string> ());
			}
			else
			{
				www = new WWW (url);
			}

			float endTime = Time.time + timeOut;
			while(!www.isDone && Time.time < endTime)	yield return null;

			if(!www.isDone)
			{
				FBCross.CurrentInstance.CallResponseComplete (FBCrossResult.RequestCompleteStatus.Error, "Request timed out", callBackKey);
			}
			else if(!string.IsNullOrEmpty (www.error))
			{
				FBCross.CurrentInstance.CallResponseComplete (FBCrossResult.RequestCompleteStatus.Error, www.error, callBackKey);
			}
			else
			{
				string result = www.texture != null ? Convert.ToBase64String (www.bytes) : www.text;
				FBCross.CurrentInstance.CallResponseComplete (FBCrossResult.RequestCompleteStatus.Success, result, callBackKey);
			}
		}

		/// <summary>
		/// The web view hands back the URL it was redirected to; the answer comes back as the
		/// message "status|key|url".
		/// </summary>
		private IEnumerator WebViewCoroutine(string url, string redirectUri, string messageName, string callBackKey)
		{
			yield return null;

			string answer = WebView.Open (url, redirectUri);
			FBCrossResult.RequestCompleteStatus status = answer != null ? FBCrossResult.RequestCompleteStatus.Success : FBCrossResult.RequestCompleteStatus.Error;

			gameObject.SendMessage (messageName, string.Format ("{0}|{1}|{2}", (int)status, callBackKey, answer ?? "?error_msg=The dialog was closed"));
		}

		private void CallResponseLoginComplete(string message)
		{
			string[] parts = message.Split (new char[]{'|'}, 3);
			FBCross.CurrentInstance.CallResponseLoginComplete (int.Parse (parts[0]), parts[2], parts[1]);
		}

		private void CallResponseComplete(string message)
		{
			string[] parts = message.Split (new char[]{'|'}, 3);
			FBCross.CurrentInstance.CallDialogResponseComplete (int.Parse (parts[0]), parts[2], parts[1]);
		}
	}
}
