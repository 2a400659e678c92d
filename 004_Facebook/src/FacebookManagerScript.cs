/*
 * Wraps the Facebook SDK in one component that survives scene loads and reports outcomes through
 * events whose string argument is an error message, with an empty string meaning success.
 * InitializeFacebook must run first; when it completes, IsInitialized is set and OnInitialized is
 * raised. Login then runs a chain: LoginCallback, GetUserProfileInfo, APICallback, LoadPictureAPI,
 * a WWW download coroutine and MyPictureCallback. Each step fills the stored FacebookUser, and
 * each end of the chain raises OnLoginComplete.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using SmartLocalization;

public delegate void FacebookEventHandler(string errorMessage);

public sealed class FacebookHandler : MonoBehaviour
{
    #region Singleton

    private static FacebookHandler _singleton = null;
    public event FacebookEventHandler OnInitialized;
    public event FacebookEventHandler OnLoginComplete;
    public event FacebookEventHandler OnError;
    public event FacebookEventHandler OnShareComplete;
    public event FacebookEventHandler OnShareError;
    public static FacebookHandler singleton
    {
        get
        {
            if (_singleton == null)
            {
                var gameObject = new GameObject();
                _singleton = gameObject.AddComponent<FacebookHandler>();
                gameObject.name = "FacebookHandlerSingleton";

                // DontDestroyOnLoad keeps the handler and its stored user alive across scene
                // loads.
                DontDestroyOnLoad(gameObject);
            }

            return _singleton;
        }
    }

    #endregion

    #region Struct

    public struct FacebookUser
    {
        public string id;
        public string firstName;
        public string lastName;
        public string userName;
        public string email;
        public Texture texture;

        /// <summary>
        /// Clear empties every field so that values from an earlier login cannot carry into the
        /// next one.
        /// </summary>
        public void Clear()
        {
            this.id = string.Empty;
            this.firstName = string.Empty;
            this.lastName = string.Empty;
            this.userName = string.Empty;
            this.email = string.Empty;
            this.texture = null;
        }
    }

    #endregion

    #region MemberFunctions

    private delegate void LoadPictureCallback(Texture texture);

    public void InitializeFacebook()
    {
        try
        {
            FB.Init(this.OnInitComplete, null, null);
        }
        catch (Exception e)
        {
            if (this.OnError != null)
                this.OnError(e.Message);
        }
    }

    public void Login()
    {
        string scope = "email,user_friends,user_photos,publish_actions";
        FB.Login(scope, this.LoginCallback);
    }

    public void Logout()
    {
        // The stored token is blanked even when the SDK reports no session.
        PlayerPrefs.SetString("facebookToken", string.Empty);

        if (FB.IsLoggedIn)
            FB.Logout();
    }
    public void GetUserProfileInfo()
    {
        // The request also asks for friends, but APICallback reads only the name fields and email
        // from the reply.
        FB.API("/me?fields=id,name,first_name,last_name,email,friends.limit(100).fields(first_name,id)",
            HttpMethod.GET,
            this.APICallback);
    }

    #endregion

    #region CoroutinesIterators

    private IEnumerator LoadPictureEnumerator(string url, LoadPictureCallback callback)
    {
        WWW www = new WWW(url);

        // Yielding the WWW object resumes the coroutine once the download has finished.
        yield return www;

        callback(www.texture);
    }

    #endregion
	
	#region Properties

	/// <summary>
	/// The flag is static, so every FacebookHandler instance shares it even though the property is
	/// per instance.
	/// </summary>
	private static bool _isInitialized = false;

    public bool IsInitialized
    {
        get { return _isInitialized; }
        private set { _isInitialized = value; }
    }

    public bool IsLogged
    {
        get { return FB.IsLoggedIn; }
    }

    public string AccessToken
    {
        // Outside an initialized, logged-in session this returns an empty string and does not read
        // FB.AccessToken.
        get { return this.IsInitialized && this.IsLogged ? FB.AccessToken : string.Empty; }
    }

    private FacebookUser _facebookUser;

    /// <summary>
    /// FacebookUser is a struct, so callers get a copy, and changing that copy does not change the
    /// stored user.
    /// </summary>
    public FacebookUser facebookUser
    {
        get { return this._facebookUser; }
    }

    #endregion

    #region EventHandlers

    /// <summary>
    /// On error the SDK session is dropped. The error, or a cancel (no error and no login), is
    /// reported through OnLoginComplete.
    /// </summary>
    private void LoginCallback(FBResult result)
    {
        if (result.Error != null)
        {
            FB.Logout();
        }
        else
        {
            if (FB.IsLoggedIn)
            {
                // Returning here holds back OnLoginComplete until the profile and picture have
                // loaded.
                this.GetUserProfileInfo();
                return;
            }
        }

        if (this.OnLoginComplete != null)
            this.OnLoginComplete(result.Error ?? "Login cancelled");
    }

    void APICallback(FBResult result)
    {
        if (result.Error != null)
        {
            // The error ends the login attempt and is reported through OnLoginComplete.
            if (this.OnLoginComplete != null)
                this.OnLoginComplete(result.Error);
            return;
        }
        var loggerJson = Util.DeserializeJSONProfile(result.Text);
        // The field is updated in place, which works because it is a field and not the copying
        // property.
        this._facebookUser.Clear();

        // The id comes from the SDK session, not from the JSON reply.
        this._facebookUser.id = FB.UserId;
        this._facebookUser.userName = loggerJson["name"];
        this._facebookUser.firstName = loggerJson["first_name"];
        this._facebookUser.lastName = loggerJson["last_name"];
        this._facebookUser.email = loggerJson["email"];

        // MyPictureCallback is passed so that the login finishes only after the picture arrives.
        this.LoadPictureAPI(Util.GetPictureURL("me", 128, 128), MyPictureCallback);
    }

    private void LoadPictureAPI(string url, LoadPictureCallback callback)
    {
        FB.API(url,
               HttpMethod.GET,
               (result) =>
               {
                   // An error here calls back with no texture, as a failed download does.
                   if (result.Error != null)
                   {
                       callback(null);
                       return;
                   }

                   var profilePictureUrl = Util.DeserializePictureURLString(result.Text);
                   // The API reply yields a picture URL, which is then downloaded by a coroutine
                   // on this component.
                   StartCoroutine(this.LoadPictureEnumerator(profilePictureUrl, callback));
               });
    }

    /// <summary>
    /// Downloads straight from a known URL, skipping the FB.API lookup that LoadPictureAPI does
    /// first.
    /// </summary>
    private void LoadPictureURL(string url, LoadPictureCallback callback)
    {
        StartCoroutine(this.LoadPictureEnumerator(url, callback));
    }

    private void MyPictureCallback(Texture texture)
    {
        // A null texture ends the login attempt with an error.
        if (texture == null)
        {
            if (this.OnLoginComplete != null)
                this.OnLoginComplete("Profile picture not loaded");
            return;
        }

        // Only here does the login chain report success, with an empty message after the texture
        // is stored.
        this._facebookUser.texture = texture;

        if (this.OnLoginComplete != null)
            this.OnLoginComplete(string.Empty);
    }

    private void OnInitComplete()
    {
        this.IsInitialized = true;

        if (this.OnInitialized != null)
            this.OnInitialized(string.Empty);
    }

    /// <summary>
    /// Reports a share result through OnShareComplete, adding a prefix to any error text; an empty
    /// message means success.
    /// </summary>
    private void Callback(FBResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            if (this.OnShareComplete != null)
                this.OnShareComplete("Error Response:\n" + result.Error);
        }
        else
        {
            if (this.OnShareComplete != null)
                this.OnShareComplete(string.Empty);
        }
    }
    #endregion
}
