using System;
using UnityEngine;

namespace FBC.Core
{
	/// <summary>
	/// The outcome of a Graph request or dialog: the error text, or the answer as text or, for an
	/// image, as bytes.
	/// </summary>
	public class FBCrossResult
	{
		public enum RequestCompleteStatus
		{
			None,
			Success,
			Error
		}

		internal string error;
		internal string stringResult;
		internal byte[] bytes;
		internal RequestCompleteStatus requestStatus;

		public FBCrossResult()
		{
		}

		public FBCrossResult(string error)
		{
			this.error = error;
			requestStatus = RequestCompleteStatus.Error;
		}

		public bool IsSuccess
		{
			get {return requestStatus == RequestCompleteStatus.Success;}
		}

		public RequestCompleteStatus RequestStatus
		{
			get {return requestStatus;}
		}

		public string Error
		{
			get {return error;}
		}

		/// <summary>
		/// The answer as text; an answer held as bytes is given back as its Base64 text.
		/// </summary>
		public string Text
		{
			get {return stringResult ?? (bytes != null ? Convert.ToBase64String (bytes) : null);}
		}

		/// <summary>
		/// The image of the answer, or null when the bytes are not an image.
		/// </summary>
		public Texture2D Texture
		{
			get
			{
				if(bytes == null)	return null;

				Texture2D texture = new Texture2D (2, 2);
				return texture.LoadImage (bytes) ? texture : null;
			}
		}
	}
}
