/*
 * Wraps Facebook OAuth login and Graph API calls for Unity behind a single static instance that
 * Init creates and CurrentInstance hands out. Login and UI dialogs open web pages through
 * FBCrossHelper.OpenWebView, and Graph reads and writes go through FBCrossHelper.Request. Each
 * callback is stored in ActionManager under a string key, and that key travels with the request.
 * Results come back through the internal CallResponse methods, which pop the callback by its key
 * and wrap the payload in an FBCrossResult. A successful login is parsed from the redirect
 * fragment into an access token and a UTC expiry, which are kept in PlayerPrefs and reloaded by
 * the next Init. Init must run before CurrentInstance, and a login must succeed before the request
 * and dialog methods do anything except report an error result to their callback.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using MiniJSON;

namespace FBC.Core
{
	public class FBCross
	{
		public const string helperGameObjectName = "FacebookCrossHelper";
		/// <summary>
		/// Method name handed to OpenWebView for login pages; its value matches the
		/// CallResponseLoginComplete method further down.
		/// </summary>
		public const string helperLoginCallBackFunction = "CallResponseLoginComplete";
		/// <summary>
		/// Method name handed to OpenWebView by the private Dialog; its value matches the name of
		/// the CallResponseComplete methods.
		/// </summary>
		public const string helperCallBackFunction = "CallResponseComplete";
		public const string FBCrossVersion = "2.1.0";

		#region Constants

		private const string facebookApiUrl = "https://graph.facebook.com/";
		private const string facebookDialogUrl = "https://m.facebook.com";
		/// <summary>
		/// PlayerPrefs key for the saved session, stored as "appId|token|expiry". SaveLogInInfo
		/// writes it, LoadLogInInfo reads it, and LogOut deletes it.
		/// </summary>
		private const string facebookPlayerPrefsDataKey = "FB_LoginInfo";

		#endregion

		#region VariablesAndProporties

		/// <summary>
		/// UTC moment the token stops working, computed as DateTime.UtcNow plus the seconds the
		/// server returned. LogOut resets it to DateTime.MinValue.
		/// </summary>
		private DateTime expiresIn;
		private string redirectUri = string.Empty;
		private string facebookAppId = string.Empty;
		/// <summary>
		/// An empty string means logged out. IsLoggedIn tests only this field, and every request,
		/// dialog and permission method checks IsLoggedIn first.
		/// </summary>
		private string accessToken = string.Empty;
		/// <summary>
		/// Set to true only by the private Dialog and set back to false only at the end of
		/// CallResponseLoginComplete. IsLoginProcessActive exposes it.
		/// </summary>
		private bool isDialogInProgress;
		private bool isShowErrorOnLog = true;
		/// <summary>
		/// Read on every access to FacebookDialogUrl and FacebookApiUrl, so a change takes effect
		/// on the next URL that is built.
		/// </summary>
		private string dialogVersion = "v2.2";
		private string graphApiVersion = "v2.2";

		/// <summary>
		/// Null until Init runs and null again after Dispose. IsInit and CurrentInstance both test
		/// it.
		/// </summary>
		private static FBCross instance;
		/// <summary>
		/// Maps the string keys returned by PushAction back to the pending callbacks, so a key can
		/// pass through the helper as plain text.
		/// </summary>
		private ActionManager actionManager;

		public bool IsLoginProcessActive
		{
			get {return isDialogInProgress;}
		}

		public string RedirectUrl
		{
			set {redirectUri = value;}
		}

		public bool IsLoggedIn
		{
			get {return !string.IsNullOrEmpty (accessToken);}	
		}

		public static bool IsInit
		{
			get {return instance == null? false: true;}
		}

		public static FBCross CurrentInstance
		{
			get
			{
				// Throws rather than returning null, so callers that may run before Init should
				// check IsInit first.
				if(instance == null)	throw new Exception ("First Call Init Function");

				return instance;
			}
		}

		public bool IsShowErrorOnLog
		{
			get {return isShowErrorOnLog;}
			set {isShowErrorOnLog = value;}
		}

		public string FacebookAppId
		{
			set {facebookAppId = value;}	
		}

		public string AccessToken
		{
			get {return accessToken;}
			set {accessToken = value;}
		}

		public DateTime ExpiresIn
		{
			get {return expiresIn;}
		}

		public string DialogVersion
		{
			get {return dialogVersion;}
			set {dialogVersion = value;}
		}

		public string GraphApiVersion
		{
			get {return graphApiVersion;}
			set {graphApiVersion = value;}
		}

		private string FacebookDialogUrl
		{
			get 
			{
				string url = string.Format("{0}/{1}/dialog/",facebookDialogUrl,dialogVersion);
				return url;
			}
		}
		private string FacebookApiUrl 
		{
			get 
			{
				string url = string.Format("{0}{1}/",facebookApiUrl,graphApiVersion);
				return url;
			}
		}

		#endregion
		#region Static and Instance Functions

		/// <summary>
		/// The constructor is private, so Init is the only way to create the instance.
		/// </summary>
		FBCross()
		{

		}
			
		/// <summary>
		/// Init the specified facebookAppId, redirectUrl, isLoadExistingSession and isSingleSingOn.
		/// </summary>
		/// <param name="facebookAppId">Facebook app identifier.</param>
		/// <param name="redirectUrl">Redirect URL.</param>
		/// <param name="isLoadExistingSession">If set to <c>true</c> is load existing session.</param>
		/// <param name="isSingleSingOn">If set to <c>true</c> is single sing on.</param>
		public static FBCross Init (string facebookAppId,string redirectUrl ,bool isLoadExistingSession = true,bool isSingleSingOn = false)
		{
			// A second call returns the existing instance, and its arguments are not checked or
			// applied.
			if(instance == null)
			{
				if(string.IsNullOrEmpty (facebookAppId))	throw new ArgumentException ("facebookAppId can not Null or Empty");
				if(string.IsNullOrEmpty (redirectUrl))	throw new ArgumentException ("redirectUrl can not Null or Empty");

				instance = new FBCross ();
				instance.facebookAppId = facebookAppId;
				instance.redirectUri = redirectUrl;
				instance.actionManager = new ActionManager();
				// Reads FBCrossHelper.Instance and discards the value, so whatever its getter sets
				// up happens during Init rather than on the first request.
				_ = FBCrossHelper.Instance;

				if(isLoadExistingSession)
				{
					// If a three-part record is saved, this overwrites facebookAppId with the
					// saved one; that is what lets the next line detect a different app. With no
					// record, the field keeps the argument and the comparison passes.
					instance.LoadLogInInfo ();

					// Clears the stored session and then restores the new app id, because LogOut
					// does not touch facebookAppId but the loaded value replaced it.
					if(instance.facebookAppId != facebookAppId)
					{
						instance.LogOut ();
						instance.facebookAppId = facebookAppId;
						Logger.Log ("Facebook app id is changed. Session is expired.");
					}
					else if (instance.IsLoggedIn && instance.expiresIn <DateTime.UtcNow)  
					{
						instance.LogOut ();
						Logger.Log("Access Token is expired. Need Relogin!");
					}
				}
				else
				{
					// When the caller does not want the old session, the persisted record is
					// deleted too, not only ignored.
					instance.LogOut ();
				}

				Debug.Log("FBCross Initialized. Version : " + FBCrossVersion);
				return instance;
			}

			return instance;
		}


		/// <summary>
		/// Dispose this instance.
		/// </summary>
		public static void Dispose()
		{
			// Only the static reference is dropped; the PlayerPrefs record stays, so a later Init
			// with session loading restores it.
			instance = null;
		}

		/// <summary>
		/// Log In the specified permissionArray and callBackAction.
		/// </summary>
		/// <param name="permissionArray">Permission array.</param>
		/// <param name="callBackAction">Call back action.</param>
		public void LogIn(string[] permissionArray,Action<FBCrossResult> callBackAction = null)
		{
			// Joins with commas, so {"email","user_friends"} becomes the scope
			// "email,user_friends".
			if(permissionArray == null)	throw new NullReferenceException ("Permission Array can not NULL");

			LogIn (string.Join (",", permissionArray),callBackAction);
		}

		/// <summary>
		/// Logs in.
		/// </summary>
		/// <param name="permissions">Permissions.</param>
		/// <param name="callBackAction">Call back action.</param>
		public void LogIn(string permissions,Action<FBCrossResult> callBackAction = null)
		{
			if(string.IsNullOrEmpty (permissions))	throw new NullReferenceException ("Permissions can not NULL or Empty");

			// A login does not check IsLoggedIn. The callback key goes with the web view and
			// returns to CallResponseLoginComplete.
			string callBackActionStr = actionManager.PushAction(callBackAction);
			FBCrossHelper.Instance.OpenWebView (GetFacebookLoginUrl (permissions), redirectUri, helperLoginCallBackFunction, callBackActionStr);
		}

		/// <summary>
		/// Clears only local state and the saved record; nothing is sent to the server.
		/// </summary>
		public void LogOut ()
		{
			accessToken = string.Empty;
			expiresIn = DateTime.MinValue;
			PlayerPrefs.DeleteKey (facebookPlayerPrefsDataKey);
			PlayerPrefs.Save ();
		}
			
		/// <summary>
		/// Requests the GET.
		/// </summary>
		/// <param name="function">Function.</param>
		/// <param name="parametres">Parametres.</param>
		/// <param name="callBackAction">Call back action.</param>
		/// <param name="timeOut">Time out.</param>
		public void RequestGet(string function,Dictionary<string,object> parametres,Action<FBCrossResult> callBackAction = null,int timeOut = 10)
		{
			// CombineFunctionAndParams appends the token. For example, "me" with {fields: id}
			// becomes ".../v2.2/me?fields=id&access_token=TOKEN".
			RequestGetCross (CombineFunctionAndParams (FacebookApiUrl,function, parametres),callBackAction,timeOut);
		}

		/// <summary>
		/// Requests the GET.
		/// </summary>
		/// <param name="requestUrl">Request URL.</param>
		/// <param name="callBackAction">Call back action.</param>
		/// <param name="timeOut">Time out.</param>
		public void RequestGet (string requestUrl,Action<FBCrossResult> callBackAction = null,int timeOut = 10)
		{
			// The string is appended right after the versioned base with no token added, so any
			// query string and access_token must already be in requestUrl.
			RequestGetCross (string.Format("{0}{1}",FacebookApiUrl,requestUrl),callBackAction,timeOut);
		}

		/// <summary>
		/// Requests the post.
		/// </summary>
		/// <param name="requestUrl">Request URL.</param>
		/// <param name="callBackAction">Call back action.</param>
		/// <param name="byteData">Byte data.</param>
		/// <param name="timeOut">Time out.</param>
		public void RequestPost (string requestUrl,Action<FBCrossResult> callBackAction = null,byte[] byteData = null,int timeOut = 10)
		{
			// As with the URL form of RequestGet, no access_token is added to requestUrl here.
			RequestPostCross (string.Format("{0}{1}",FacebookApiUrl,requestUrl),callBackAction,byteData,timeOut);
		}

		/// <summary>
		/// Requests the post.
		/// </summary>
		/// <param name="function">Function.</param>
		/// <param name="parametres">Parametres.</param>
		/// <param name="callBackAction">Call back action.</param>
		/// <param name="byteData">Byte data.</param>
		/// <param name="timeOut">Time out.</param>
		public void RequestPost (string function,Dictionary<string,object> parametres,Action<FBCrossResult> callBackAction = null,byte[] byteData = null,int timeOut = 10)
		{
			RequestPostCross (CombineFunctionAndParams (FacebookApiUrl,function, parametres),callBackAction,byteData,timeOut);
		}

		/// <summary>
		/// When logged out, the error result goes straight to the callback and nothing is pushed,
		/// so no key is left pending in actionManager.
		/// </summary>
		private void RequestPostCross(string url,Action<FBCrossResult> callBackAction,byte[] byteData,int timeOut)
		{
			if(!IsLoggedIn)
			{
				if (callBackAction != null) 	callBackAction(new FBCrossResult ("First use LogIn() function"));
				return;
			}

			string callBackActionStr = actionManager.PushAction (callBackAction);
			// The second argument is true here and false in RequestGetCross, and it is the only
			// difference between the two paths besides byteData.
			FBCrossHelper.Instance.Request (url, true, byteData, callBackActionStr, timeOut);
		}

		private void RequestGetCross(string url,Action<FBCrossResult> callBackAction,int timeOut)
		{
			if(!IsLoggedIn)
			{
				if (callBackAction != null)		callBackAction(new FBCrossResult ("First use LogIn() function"));	
				return;
			}
			string callBackActionStr = actionManager.PushAction (callBackAction);
			FBCrossHelper.Instance.Request (url, false, null, callBackActionStr, timeOut);
		}

		/// <summary>
		/// Dialog the specified method, param and callBackActionStr.
		/// </summary>
		/// <param name="method">Method.</param>
		/// <param name="param">Parameter.</param>
		/// <param name="callBackActionStr">Call back action string.</param>
		private void Dialog(string method = "",Dictionary<string,object> param = null,string callBackActionStr = "")
		{
			// param must not be null, because BuildParams enumerates it. The flag set here is
			// cleared only by the login handler.
			isDialogInProgress = true;	
			FBCrossHelper.Instance.OpenWebView (FacebookDialogUrl + method + "?" + BuildParams (param), redirectUri, helperCallBackFunction, callBackActionStr);
		}

		/// <summary>
		/// Dialog the specified method, param and callBackAction.
		/// </summary>
		/// <param name="method">Method.</param>
		/// <param name="param">Parameter.</param>
		/// <param name="callBackAction">Call back action.</param>
		public void Dialog(string method = "",Dictionary<string,object> param = null,Action<FBCrossResult> callBackAction = null)
		{
			// Login gate shared with RequestGetCross and RequestPostCross; the callback is pushed
			// only after it passes.
			if(!IsLoggedIn)
			{
				if (callBackAction != null) 	callBackAction(new FBCrossResult ("First use LogIn() function"));
				return;
			}

			string callBackActionStr = actionManager.PushAction (callBackAction);
			Dialog (method, param, callBackActionStr);
		}

		internal void CallResponseComplete (int resultTypeInt,string result,string callBackKey)
		{
			// Popping the key means each callback runs at most once. A key pushed with a null
			// callback returns here without doing anything, provided PopAction gives null for it.
			Action<FBCrossResult> callBackAction = actionManager.PopAction (callBackKey);

			if(callBackAction == null)	return;

			FBCrossResult crossResult = new FBCrossResult ();

			// Any integer other than Error or Success matches neither case, and the freshly
			// constructed result is passed on unchanged.
			switch ((FBCrossResult.RequestCompleteStatus)resultTypeInt) 
			{
			case FBCrossResult.RequestCompleteStatus.Error:
				if(isShowErrorOnLog)	Debug.LogError (result);
				crossResult.error = result;
				crossResult.requestStatus = FBCrossResult.RequestCompleteStatus.Error;
				break;

			case FBCrossResult.RequestCompleteStatus.Success:
				// The payload is tried as Base64 first and kept as text only if decoding throws. A
				// text reply that happens to be valid Base64, such as "abcd", ends up in bytes,
				// and stringResult stays unset.
				try 
				{
					crossResult.bytes = System.Convert.FromBase64String (result);
				} 
				catch (Exception) 
				{
					crossResult.stringResult = result;
				}


				crossResult.requestStatus = FBCrossResult.RequestCompleteStatus.Success;
				break;
			}

			if(callBackAction != null)	callBackAction (crossResult);
		}


		/// <summary>
		/// Calls the dialog response complete.
		/// </summary>
		/// <param name="resultTypeInt">Result type int.</param>
		/// <param name="result">Result.</param>
		/// <param name="callBackKey">Call back key.</param>
		internal void CallDialogResponseComplete(int resultTypeInt,string result,string callBackKey)
		{
			// Errors are detected by substring. A redirect carrying error_code or error_msg is
			// reported as Error even when the helper said Success.
			if(result.Contains ("error_code") || result.Contains ("error_msg") )
			{
				resultTypeInt = (int)FBCrossResult.RequestCompleteStatus.Error;
			}

			Dictionary<string,string> dictionaryResult = UrlQueryToDictionary (result);
			string dictionaryToJsonResult = string.Empty;

			if(dictionaryResult != null)
			{
				dictionaryToJsonResult = DictionaryToJson (dictionaryResult);
			}

			CallResponseComplete (resultTypeInt,string.IsNullOrEmpty(dictionaryToJsonResult) ? result: dictionaryToJsonResult , callBackKey);
		}

		/// <summary>
		/// Typed overload used by GetNewPermissionIfNotExist to deliver its outcome to the key it
		/// pushed earlier.
		/// </summary>
		internal void CallResponseComplete(FBCrossResult.RequestCompleteStatus resultType,string result,string callBack)
		{
			this.CallResponseComplete ((int)resultType,result,callBack);
		}

		/// <summary>
		/// Calls the response login complete.
		/// </summary>
		/// <param name="resultTypeInt">Result type int.</param>
		/// <param name="result">Result.</param>
		internal void CallResponseLoginComplete(int resultTypeInt,string result,string callBackKey)
		{
			// A cancelled or failed login goes to LogOut, which wipes any earlier valid session as
			// well.
			if(!result.Contains ("error_code") &&!result.Contains ("error_msg") && resultTypeInt == (int)FBCrossResult.RequestCompleteStatus.Success)
			{
				// The token is saved before the callback runs, so the callback already sees
				// IsLoggedIn as true.
				ParseTokens (result);
				SaveLogInInfo ();
			}
			else
			{
				LogOut();
			}

			CallDialogResponseComplete (resultTypeInt,result,callBackKey);
			// The flag is cleared only after the callback returns, so IsLoginProcessActive is
			// still true inside the callback.
			isDialogInProgress = false;
		}

		#endregion

		#region Support Methods

		/// <summary>
		/// Urls the query to dictionary.
		/// </summary>
		/// <returns>The query to dictionary.</returns>
		/// <param name="uri">URI.</param>
		private Dictionary<string,string> UrlQueryToDictionary(string uri)
		{
			Dictionary<string,string> dictionary = null;
			try 
			{
				MatchCollection matchs = Regex.Matches(uri,@"[\?&](([^&=]+)=([^&=#]*))", RegexOptions.Compiled);
				dictionary = new Dictionary<string,string>(matchs.Count);

				foreach (Match match in matchs) 
				{
					// A repeated key makes Add throw, so the whole result becomes null through the
					// catch, and the caller falls back to the raw string.
					dictionary.Add(Uri.UnescapeDataString(match.Groups[2].Value), Uri.UnescapeDataString(match.Groups[3].Value));
				}

				return dictionary;
			} 
			catch (Exception exception) 
			{
				Debug.LogException(exception);
			}

			return null;
		}

		/// <summary>
		/// Keys of the form name[i] are collected into one list under name, and other keys are
		/// copied as they are. For example, "to[0]=1&amp;to[1]=2" becomes {"to":["1","2"]}. The
		/// bracket indexes are dropped, values are added in enumeration order, and a plain key
		/// equal to a group name makes the second Add throw.
		/// </summary>
		private string DictionaryToJson(Dictionary<string, string> dictionary)
		{
			Dictionary<string,object> outPutDictionary = new Dictionary<string, object> ();
			Dictionary<string,List<object>> grupDictionary = new Dictionary<string, List<object>> ();

			foreach(KeyValuePair<string,string> pair in dictionary)
			{
				string startStr = GetStringUntil (pair.Key,"[");

				if(!string.IsNullOrEmpty (startStr))
				{
					if(grupDictionary.ContainsKey (startStr))
					{
						grupDictionary [startStr].Add (pair.Value);
					}
					else
					{
						List<object> objs = new List<object> ();
						objs.Add (pair.Value);
						grupDictionary.Add (startStr, objs);
					}
				}
				else
				{
					outPutDictionary.Add (pair.Key,pair.Value);
				}
			}

			foreach(KeyValuePair<string,List<object>> pair in grupDictionary)
			{
				outPutDictionary.Add (pair.Key,pair.Value);
			}

			string jsonResult = Json.Serialize (outPutDictionary);
			return jsonResult;
		}

		private string GetStringUntil(string s,string seperater)
		{
			// Returns a prefix only when the separator is after position 0. So "to[0]" gives "to",
			// while "[0]" and "to" both give "" and are treated as plain keys.
			int endIndex = s.IndexOf(seperater);

			if(endIndex >0)
			{
				return s.Substring (0,endIndex);
			}

			return "";
		}

		#endregion

		#region Log In
		/// <summary>
		/// Loads the log in info.
		/// </summary>
		public void LoadLogInInfo()
		{
			// GetString returns "" for a missing key, which splits into a single part, so nothing
			// is loaded. A token containing '|' gives more than three parts and is also ignored.
			string loginInfo = PlayerPrefs.GetString (facebookPlayerPrefsDataKey);
			string[] splitedData = loginInfo.Split ('|');

			if(splitedData != null && splitedData.Length == 3)
			{
				facebookAppId = splitedData[0];
				accessToken = splitedData[1];
				// A third part that DateTime.Parse cannot read throws to the caller, which
				// includes Init.
				expiresIn = DateTime.Parse(splitedData[2]);
			}
		}

		private void SaveLogInInfo()
		{
			// The expiry is written in the current culture's default DateTime format, and
			// LoadLogInInfo reads it back with DateTime.Parse under the current culture.
			string loginInfo = string.Format ("{0}|{1}|{2}",facebookAppId,accessToken,expiresIn.ToString());
			PlayerPrefs.SetString (facebookPlayerPrefsDataKey,loginInfo);
			PlayerPrefs.Save ();
		}

		private string GetFacebookLoginUrl(string permissions)
		{			
			Dictionary<string,object> parametres = new Dictionary<string,object>();
			parametres.Add ("client_id",facebookAppId);
			parametres.Add ("redirect_uri",redirectUri);
			parametres.Add ("display","popup");
			parametres.Add ("response_type","token");
			parametres.Add ("scope",permissions);

			// A token already exists on the second login made by GetNewPermissionIfNotExist, so
			// that request carries auth_type=rerequest.
			if(IsLoggedIn)
			{
				parametres.Add ("auth_type","rerequest");
			}
			string url = string.Format ("{0}oauth?{1}",FacebookDialogUrl,BuildParams (parametres));

			return url;
		}

		/// <summary>
		/// Builds the parameters.
		/// </summary>
		/// <returns>The parameters.</returns>
		/// <param name="parametres">Parametres.</param>
		private string BuildParams(Dictionary<string, object> parametres)
		{
			string paramString = string.Empty;

			foreach (var item in parametres) 
			{
				// Values are written with ToString and no escaping; for example, {a:1, b:"x"}
				// gives "a=1&b=x", and an empty dictionary gives "". Only CombineFunctionAndParams
				// passes the result through Uri afterwards.
				paramString += string.Format ("{0}={1}&",item.Key,item.Value);
			}

			paramString = paramString.TrimEnd ('&');
			return paramString;
		}

		/// <summary>
		/// Parses the tokens
		/// </summary>
		/// <param name="responseData">Response data.</param>
		private void ParseTokens(string responseData)
		{
			// A response with no '#' makes Substring throw here, before the try block.
			int index = responseData.IndexOf ('#');
			responseData = responseData.Substring (index,responseData.Length - index);
			try 
			{
				// The access_token group is greedy and backtracks to the last "&expires_in=", and
				// expires_in takes everything after it. So "#access_token=ABC&expires_in=5183"
				// gives token "ABC" and an expiry of now plus 5183 seconds.
				string regexPatern = string.Format ("#access_token={0}&expires_in={1}",@"(?<access_token>.+)",@"(?<expires_in>.+)");
				Match match = Regex.Match (responseData, regexPatern);

				// The token is assigned before the expiry is parsed. When the pattern fails, both
				// groups are "", so the token becomes empty and the double.Parse that follows
				// throws into the catch, leaving the user logged out.
				accessToken = match.Groups ["access_token"].Value;
				expiresIn = DateTime.UtcNow.AddSeconds (double.Parse (match.Groups ["expires_in"].Value));
			} 
			catch (Exception exception) 
			{
				Debug.LogException(exception);
			}	
		}

		private string CombineFunctionAndParams(string apiUrl,string function,Dictionary<string, object> parametres)
		{
			// A null dictionary is replaced, but a dictionary the caller passes in is changed in
			// place. Passing one that already holds access_token, or reusing it for a second call,
			// makes this Add throw.
			if(parametres == null)	parametres = new Dictionary<string, object> ();

			parametres.Add ("access_token",accessToken);

			string url = string.Format ("{0}{1}?{2}",apiUrl,function,BuildParams (parametres));
			// Going through Uri.AbsoluteUri escapes characters such as spaces, so "first name" is
			// sent as "first%20name".
			Uri uri = new Uri (url);
			url = uri.AbsoluteUri;
			return url;
		}
		#endregion

		#region Game_Group_Create

		/// <summary>
		/// Games the group create.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="description">Description.</param>
		/// <param name="privacy">Privacy.</param>
		private void GameGroupCreate (string name,string description,string privacy,Action<FBCrossResult> callBackAction)
		{
			Dictionary<string,object> parameters = new Dictionary<string, object> ();          
			parameters["redirect_uri"] = redirectUri;              

			if (!string.IsNullOrEmpty(name))                
			{
				parameters["name"] = name;             
			}                
			if (!string.IsNullOrEmpty(description))                
			{
				parameters["description"] = description;
			}

			if (!string.IsNullOrEmpty(privacy))          
			{              
				parameters["privacy"] = privacy;            
			}
		}

		#endregion

		#region Dialog With UI

		/// <summary>
		/// Apps the request.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="to">To.</param>
		/// <param name="filters">Filters.</param>
		/// <param name="excludeIds">Exclude identifiers.</param>
		/// <param name="maxRecipients">Max recipients.</param>
		/// <param name="data">Data.</param>
		/// <param name="title">Title.</param>
		/// <param name="objectID">Object I.</param>
		/// <param name="actionType">Action type.</param>
		public void AppRequest(string message = "",string[] to = null,List<object> filters = null,
			string[] excludeIds = null,int? maxRecipients = null,string data = "",string title = "",
			string objectID ="",string actionType ="",Action<FBCrossResult> callBackAction = null)
		{
			// Only non-empty arguments become query fields. The result goes through the public
			// Dialog, so a logged-out call only reports an error result to the callback.
			Dictionary<string,object> parameters = new Dictionary<string,object>();

			if (!string.IsNullOrEmpty(message))            
			{              
				parameters["message"] = message;            
			}            

			if (to != null)
			{              
				parameters["to"] = string.Join(",", to);
			}            

			// filters
			if (filters != null)            
			{
				string paramFilters = string.Empty;

				// Filter objects are joined by their ToString with no separator, so a single
				// filter "app_users" becomes "filters=app_users".
				foreach (var filter in filters)                
				{
					paramFilters += filter.ToString();
				}

				parameters["filters"] = paramFilters;
			}            
			if (excludeIds != null)            
			{               
				parameters["exclude_ids"] = string.Join(",", excludeIds);
			}            

			if (maxRecipients.HasValue)            
			{
				parameters["max_recipients"] = maxRecipients.ToString();
			}            

			if (!string.IsNullOrEmpty(data))            
			{
				parameters["data"] = data;            
			}            

			if (!string.IsNullOrEmpty(title))            
			{
				parameters["title"] = title;            
			}

			// These two fields are set after the optional ones, so they always end up in the
			// dialog URL.
			parameters["app_id"]  = facebookAppId;
			parameters["redirect_uri"] = redirectUri;
			Dialog ("apprequests",parameters, callBackAction); 
		}

		/// <summary>
		/// Feeds the request.
		/// </summary>
		/// <param name="to">To.</param>
		/// <param name="link">Link.</param>
		/// <param name="linkName">Link name.</param>
		/// <param name="linkCaption">Link caption.</param>
		/// <param name="linkDescription">Link description.</param>
		/// <param name="picture">Picture.</param>
		/// <param name="mediaSource">Media source.</param>
		/// <param name="actionName">Action name.</param>
		/// <param name="actionLink">Action link.</param>
		/// <param name="reference">Reference.</param>
		/// <param name="properties">Properties.</param>
		/// <param name="callBackAction">Call back action.</param>
		public void FeedRequest (string to = "",string link = "",
			string linkName = "",string linkCaption = "",string linkDescription = "",
			string picture = "",string mediaSource = "",string actionName = "",
			string actionLink = "",string reference = "",
			Dictionary<string,string[]> properties = null,
			Action<FBCrossResult> callBackAction = null)
		{
			// Every field is optional apart from app_id and redirect_uri. The dialog URL becomes
			// ".../dialog/feed?app_id=ID&redirect_uri=URI&...".
			Dictionary<string,object> parameters = new Dictionary<string,object>(); 
			parameters["app_id"] = facebookAppId;
			parameters["redirect_uri"] = redirectUri;

			if (!string.IsNullOrEmpty(to))            
			{
				parameters["to"] = to;            
			}            

			if (!string.IsNullOrEmpty(link))            
			{
				parameters["link"] = link;            
			} 

			if (!string.IsNullOrEmpty(linkName))
			{
				parameters["name"] = linkName;
			}

			if (!string.IsNullOrEmpty(linkCaption))
			{
				parameters["caption"] = linkCaption;
			}

			if (!string.IsNullOrEmpty(linkDescription))
			{
				parameters["description"] = linkDescription;
			}

			if (!string.IsNullOrEmpty(picture))
			{
				parameters["picture"] = picture;
			}

			if (!string.IsNullOrEmpty(mediaSource))
			{
				parameters["source"] = mediaSource;
			}

			if (!string.IsNullOrEmpty(actionName) && !string.IsNullOrEmpty(actionLink))            
			{                
				parameters["action_links"] = "[{\"name\":\"" + actionName + "\",\"link\":\"" + actionLink + "\"}]";            
			}            

			if (!string.IsNullOrEmpty(reference))            
			{
				parameters["ref"] = reference;            
			}

			Dialog ("feed",parameters, callBackAction);
		}
		#endregion


		#region Permissions

	
		/// <summary>
		/// Gets the new permission, if given permission For facebook user has not been granted.
		/// </summary>
		/// <param name="permission">Permission.</param>
		/// <param name="callBackAction">Call back action.</param>
		public void GetNewPermissionIfNotExist(string permission,Action<FBCrossResult> callBackAction = null)
		{
			if(!IsLoggedIn)
			{
				if (callBackAction != null)	callBackAction(new FBCrossResult ("First use LogIn() function"));	
				return;
			}

			// The key is pushed before the asynchronous chain starts. Every branch below ends in
			// one CallResponseComplete on this key, which pops and runs the caller's callback.
			string callBackActionStr = actionManager.PushAction (callBackAction);

			//Izin daha önceden verilmemiş ise izinleri grupla ve 2.kez izin iste
			IsPermissionGranted (permission, beforeDialogResult => 
				{
					if(!beforeDialogResult)
					{
						string[] permissionArray = new string[]{permission};

						// Re-login asks for this single permission, and GetFacebookLoginUrl adds
						// auth_type=rerequest because a token exists.
						LogIn(permissionArray,fbCrossResult => 
							{
								if(fbCrossResult.IsSuccess)
								{
									// Checks again after the login, because a successful login
									// does not mean the user accepted the permission.
									IsPermissionGranted (permission, afterDialogResult => 
										{
											if(afterDialogResult)
											{
												CallResponseComplete(FBCrossResult.RequestCompleteStatus.Success,fbCrossResult.Text,callBackActionStr);
											}
											else
											{
												CallResponseComplete(FBCrossResult.RequestCompleteStatus.Error,"Permission not granted",callBackActionStr);
											}
										} 
									);
								}
								else
								{
									// The login's own status and error text are forwarded, so the
									// caller sees why the re-login failed.
									CallResponseComplete(fbCrossResult.RequestStatus, fbCrossResult.error,callBackActionStr);
								}
							}
						);
					}
					else
					{
						CallResponseComplete(FBCrossResult.RequestCompleteStatus.Success, "Permission granted before",callBackActionStr);
					}
				} 
			);
		}

		/// <summary>
		/// Ises the permission granted.
		/// </summary>
		/// <param name="permission">Permission.</param>
		/// <param name="callBackAction">Call back action.</param>
		public void IsPermissionGranted(string permission,Action<bool> callBackAction = null)
		{
			// An empty string passes this check. The callback then reports whatever the server
			// lists for "", which is normally false.
			if(permission == null)	throw new NullReferenceException ("permission can not NULL or Empty");

			IsPermissionsGranted (new string[]{permission},scopeResults => 
				{
					if (callBackAction != null)
					{
						// A null map means the permissions request failed or its reply could not
						// be parsed. Both that case and a permission missing from the map report
						// false.
						if(scopeResults == null)
						{
							callBackAction(false);
						}
						else if(scopeResults.ContainsKey(permission))
						{
							callBackAction(scopeResults[permission]);
						}
						else
						{
							callBackAction(false);
						}
					}
				}
			);
		}

		/// <summary>
		/// Ises the permission granted.
		/// </summary>
		/// <param name="permission">Permission array.</param>
		/// <param name="callBackAction">Call back action.</param>
		public void IsPermissionsGranted(string[] permission,Action<Dictionary<string,bool>> callBackAction = null)
		{
			// Takes a permission list and passes back a map with exactly one bool per requested
			// name; names the server did not list map to false. On request failure or any parse
			// error, the callback gets null instead.
			if(permission == null)	throw new NullReferenceException ("permission array can not NULL");

			GetMyPermissions (fbCrossResult => 
				{
					if(fbCrossResult.IsSuccess)
					{
						try 
						{
							//Give result from server
							Dictionary<string,bool> permissionScopes = new Dictionary<string, bool>();

							//Give result for check
							Dictionary<string,bool> requestPermissionStatus = new Dictionary<string, bool>();

							string responseData = fbCrossResult.Text;
							Dictionary<string, object> permissionsData = Json.Deserialize(responseData) as Dictionary<string, object>;

							List<object> permissions = permissionsData["data"] as List<object>;

							// Two reply shapes are handled. Without "access_token" in the text,
							// each data item is {permission, status}, and granted means status
							// equals "granted". Otherwise each item maps permission names to 1 or
							// 0.
							if(!responseData.Contains("access_token"))
							{
								for (int i = 0; i < permissions.Count; i++) 
								{
									Dictionary<string, object> permission1 = permissions[i] as Dictionary<string, object>;

									// For example, data
									// [{"permission":"email","status":"granted"},{"permission":"user_friends","status":"declined"}]
									// gives {email: true, user_friends: false}. A permission
									// listed twice makes Add throw into the catch.
									permissionScopes.Add(permission1["permission"].ToString(),permission1["status"].ToString() == "granted");
								}
							}
							else
							{
								for (int i = 0; i < permissions.Count; i++) 
								{
									Dictionary<string, object> permission1 = permissions[i] as Dictionary<string, object>;

									foreach (var item in permission1) 
									{
										permissionScopes.Add(item.Key,Convert.ToInt16(item.Value) == 1);
									}
								}
							}

							//Request için sadece istenilen izinleri ekle
							foreach(string permissionStr in permission)
							{
								bool granted = false;

								if(permissionScopes.ContainsKey(permissionStr))
								{
									granted = permissionScopes[permissionStr];
								}

								requestPermissionStatus.Add(permissionStr,granted);
							}

							// This call is inside the try block, so an exception thrown by
							// callBackAction itself is caught below and causes a second call with
							// null.
							if (callBackAction != null)											callBackAction(requestPermissionStatus);
						} 
						catch (Exception exception) 
						{
							if (callBackAction != null)											callBackAction(null);
							Debug.LogException(exception);
						}
					}
					else
					{
						if (callBackAction != null)												callBackAction(null);
					}
				} 
			);
		}

		#endregion

		#region Game Requests

		/// <summary>
		/// Gets my permissions.
		/// </summary>
		/// <param name="callBackAction">Call back action.</param>
		public void GetMyPermissions(Action<FBCrossResult> callBackAction = null)
		{
			// Passes no parameters, so the URL carries only the access_token that
			// CombineFunctionAndParams adds.
			RequestGet ("me/permissions",null,callBackAction);
		}


		/// <summary>
		/// Get user access My Facebook Info.
		/// </summary>
		/// <param name="callBackAction">Call back action.</param>
		public void GetMyFacebookInfo(Action<FBCrossResult> callBackAction = null)
		{
			RequestGet ("me",null,callBackAction);
		}

		/// <summary>
		/// Gets my facebook identifier.
		/// </summary>
		/// <param name="callBackAction">Call back action.</param>
		public void GetMyFacebookId(Action<FBCrossResult> callBackAction = null)
		{
			// Limits the reply to the id field, sent as "me?fields=id&access_token=TOKEN".
			Dictionary<string, object> parametres = new Dictionary<string, object>()
			{
				{"fields","id"},
			};
			RequestGet ("me",parametres,callBackAction);
		}

		/// <summary>
		/// Get user access My Facebook Name.
		/// </summary>
		/// <param name="callBackAction">Call back action.</param>
		public void GetMyFacebookName(Action<FBCrossResult> callBackAction = null)
		{
			Dictionary<string, object> parametres = new Dictionary<string, object>()
			{
				{"fields","name"},
			};
			RequestGet ("me",parametres,callBackAction);
		}

		/// <summary>
		/// Get user access My Facebook Photo.
		/// </summary>
		/// <param name="callBackAction">Call back action.</param>
		public void GetMyFacebookPhoto(Action<FBCrossResult> callBackAction = null,int width = 50,int height = 50)
		{
			// The int values are formatted by BuildParams, giving
			// "me/picture?width=50&height=50&access_token=TOKEN" with the defaults.
			Dictionary<string,object> parametres = new Dictionary<string,object>()
			{
				{"width",width},
				{"height",height}
			};

			RequestGet ("me/picture",parametres,callBackAction);
		}

		/// <summary>
		/// Gets my facebook friend list.
		/// </summary>
		/// <param name="callBackAction">Call back action.</param>
		public void GetFacebookFriendList(Action<FBCrossResult> callBackAction = null)
		{
			RequestGet ("me/friends",null,callBackAction);
		}

		/// <summary>
		/// Gets my facebook friend game player list.
		/// </summary>
		/// <param name="callBackAction">Call back action.</param>
		public void GetMyFacebookFriendGamePlayerList(Action<FBCrossResult> callBackAction = null)
		{
			// Runs the permission check for user_friends first. On failure, that result goes to
			// the caller unchanged and the friends request is not sent.
			GetNewPermissionIfNotExist ("user_friends",fbCrossResult => 
				{
					if(fbCrossResult.IsSuccess)
					{
						Dictionary<string,object> parametres = new Dictionary<string, object>();
						parametres.Add("fields","installed");

						RequestGet ("me/friends",parametres,callBackAction);
					}
					else
					{
						if (callBackAction != null)	callBackAction(fbCrossResult);
					}
				}
			);
		}

		/// <summary>
		/// Gets the invatable friends.
		/// </summary>
		/// <param name="callBackAction">Call back action.</param>
		/// <param name="limit">Limit.</param>
		public void GetInvatableFriends(Action<FBCrossResult> callBackAction = null,uint limit = 50)
		{
			// limit is unsigned, so only 0 reaches this throw.
			if(limit <= 0)	throw new ArgumentException ("limit can not lower than 0");

			GetNewPermissionIfNotExist("user_friends",fbCrossResult => 
				{
					if(fbCrossResult.IsSuccess)
					{
						Dictionary<string,object> parametres = new Dictionary<string, object>();
						parametres.Add("limit",limit);
						RequestGet ("me/invitable_friends",parametres,callBackAction);
					}
					else
					{
						if (callBackAction != null)		callBackAction(fbCrossResult);
					}
				}
			);
		}

		/// <summary>
		/// Posts the message on my wall.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="link">Link.</param>
		/// <param name="pictureLink">Picture link.</param>
		/// <param name="callBackAction">Call back action.</param>
		public void PostMessageOnMyWall (string message,string link = null,string pictureLink = null,Action<FBCrossResult> callBackAction = null)
		{
			// Throws only when all three arguments are empty. A null message is still added, and
			// BuildParams formats it as "message=".
			if(string.IsNullOrEmpty(message) && string.IsNullOrEmpty(link) && string.IsNullOrEmpty(pictureLink))	throw new Exception ("All Params can not NULL");

			GetNewPermissionIfNotExist("publish_actions",fbCrossResult => 
				{
					if(fbCrossResult.IsSuccess)
					{
						Dictionary<string,object> parametres = new Dictionary<string, object>() 
						{
							{"message",message},
						};

						if(!string.IsNullOrEmpty(link))
							parametres.Add ("link",link);

						if(!string.IsNullOrEmpty(pictureLink))
							parametres.Add ("picture",pictureLink);

						// This goes through the dictionary form of RequestPost, so the access
						// token is added to the URL.
						RequestPost ("me/feed",parametres,callBackAction);
					}
					else
					{
						if (callBackAction != null)	callBackAction(fbCrossResult);
					}
				}
			);
		}


		/// <summary>
		/// Posts the photo on my wall.
		/// </summary>
		/// <param name="byteData">Byte data.</param>
		/// <param name="callBackAction">Call back action.</param>
		/// <param name="message">Message.</param>
		public void PostPhotoOnMyWall(byte[] byteData,Action<FBCrossResult> callBackAction = null,string message = null)
		{
			// Like the other permission-gated helpers, this posts only after publish_actions is
			// confirmed or newly granted.
			GetNewPermissionIfNotExist("publish_actions",fbCrossResult => 
				{
					if(fbCrossResult.IsSuccess)
					{
						Dictionary<string,object> parametres = new Dictionary<string, object>() 
						{
							{"message",(message == null? string.Empty: message)},
						};
						// byteData is passed to the helper as the POST body, and the message
						// travels in the query string.
						RequestPost ("me/photos",parametres, callBackAction,byteData);
					}
					else
					{
						if (callBackAction != null)	callBackAction(fbCrossResult);
					}
				}
			);
		}

		/// <summary>
		/// Get My Email.
		/// </summary>
		/// <param name="callBackAction">Call back action.</param>
		public void GetMyEmail(Action<FBCrossResult> callBackAction = null)
		{
			// The email, location, birthday and relationship helpers share one pattern: confirm a
			// permission, then request "me" with a single fields value.
			GetNewPermissionIfNotExist("email",fbCrossResult => 
				{
					if(fbCrossResult.IsSuccess)
					{
						Dictionary<string,object> parametres = new Dictionary<string,object>();
						parametres.Add("fields","email");

						RequestGet ("me",parametres,callBackAction);
					}
					else
					{
						if (callBackAction != null)	callBackAction(fbCrossResult);
					}
				}
			);
		}

		/// <summary>
		/// Get user access My Location.
		/// </summary>
		/// <param name="callBackAction">Call back action.</param>
		public void GetMyLocation(Action<FBCrossResult> callBackAction = null)
		{
			GetNewPermissionIfNotExist("user_location",fbCrossResult => 
				{
					if(fbCrossResult.IsSuccess)
					{
						Dictionary<string,object> parametres = new Dictionary<string,object>();
						parametres.Add("fields","location");

						RequestGet ("me",parametres,callBackAction);
					}
					else
					{
						if (callBackAction != null)	callBackAction(fbCrossResult);
					}
				}
			);
		}

		/// <summary>
		/// Get user access My Birthday.
		/// </summary>
		/// <param name="callBackAction">Call back action.</param>
		public void GetMyBirthday(Action<FBCrossResult> callBackAction = null)
		{
			GetNewPermissionIfNotExist("user_birthday",fbCrossResult => 
				{
					if(fbCrossResult.IsSuccess)
					{
						Dictionary<string,object> parametres = new Dictionary<string,object>();
						parametres.Add("fields","birthday");

						RequestGet ("me",parametres,callBackAction);
					}
					else
					{
						if (callBackAction != null)	callBackAction(fbCrossResult);
					}
				}
			);
		}

		/// <summary>
		/// Get user access My Relationship.
		/// </summary>
		/// <param name="callBackAction">Call back action.</param>
		public void GetMyRelationship(Action<FBCrossResult> callBackAction = null)
		{
			GetNewPermissionIfNotExist("user_relationships",fbCrossResult => 
				{
					if(fbCrossResult.IsSuccess)
					{
						Dictionary<string,object> parametres = new Dictionary<string, object>();
						parametres.Add("fields","relationship_status");

						RequestGet ("me",parametres,callBackAction);
					}
					else
					{
						if (callBackAction != null)	callBackAction(fbCrossResult);
					}
				}
			);
		}
		#endregion

		#region Session



		/// <summary>
		/// Determines whether this instance is session valid on facebook.
		/// </summary>
		/// <param name="callBackAction">Call back action.</param>
		public void IsSessionValidOnFacebook(Action<bool> callBackAction = null)
		{
			// When logged out, RequestGetCross returns an error result and this reports false. Any
			// reply text containing "error" anywhere also counts as invalid.
			RequestGet ("me",null,fbResult => 
				{
					if(callBackAction != null)
					{
						bool callBackAction2 = fbResult.IsSuccess && !string.IsNullOrEmpty(fbResult.Text) && !fbResult.Text.Contains("error");

						callBackAction(callBackAction2);
					}
				}
			);
		}

		/// <summary>
		/// Exchanges the current access token for a long lived one.
		/// </summary>
		/// <param name="appSecret">App secret.</param>
		/// <param name="callBackAction">Call back action.</param>
		public void ExtendAccessToken(string appSecret,Action<FBCrossResult> callBackAction = null)
		{
			// This call goes through the dictionary form of RequestGet, so the current token is
			// sent both as fb_exchange_token and as the access_token that CombineFunctionAndParams
			// adds.
			if(string.IsNullOrEmpty(appSecret))	throw new ArgumentException ("appSecret can not NULL or Empty");

			Dictionary<string,object> parametres = new Dictionary<string,object>();
			parametres["grant_type"] = "fb_exchange_token";
			parametres["client_id"] = string.Format("{0}",facebookAppId);
			parametres["client_secret"] = string.Format("{0}",appSecret);
			parametres["fb_exchange_token"] = accessToken;

			RequestGet ("oauth/access_token",parametres,fbResult => 
				{
					if(fbResult.IsSuccess)
					{
						try 
						{
							// expires must be the last pair in the response, because the greedy
							// group takes everything after it. The new token and expiry are saved
							// before the callback. The expiry is parsed first, so a reply that the
							// pattern does not match throws before the token is replaced. The
							// callback gets the raw result even when this parse fails.
							string regexPatern = string.Format ("access_token={0}&expires={1}",@"(?<access_token>.+)",@"(?<expires>.+)");
							// For example, "access_token=NEW&expires=5183944" sets the token to
							// NEW and the expiry to now plus 5183944 seconds.
							Match match = Regex.Match (fbResult.Text, regexPatern);

							expiresIn = DateTime.UtcNow.AddSeconds (double.Parse (match.Groups ["expires"].Value));
							accessToken = match.Groups ["access_token"].Value;
							SaveLogInInfo ();
						} 
						catch (Exception exception) 
						{
							Debug.LogException(exception);
						}
					}

					// The callback always gets the server result unchanged, whether or not the
					// token was replaced.
					if(callBackAction != null)	callBackAction(fbResult);
				}
			);
		}
		#endregion
	}

	/// <summary>
	/// A static switch for the session messages that Init logs. Error logging in
	/// CallResponseComplete is controlled by IsShowErrorOnLog instead.
	/// </summary>
	internal class Logger
	{
		static bool isLogEnable = true;

		public static bool IsLogEnable
		{
			get{return isLogEnable;}
			set {isLogEnable = value;}
		}

		public static void Log (object message) 
		{
			// While disabled, messages are dropped and not buffered.
			if(isLogEnable)
			{
				Debug.Log (message);
			}
		}
	}
}
