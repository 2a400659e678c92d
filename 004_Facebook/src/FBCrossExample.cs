/*
 * Drives a Unity IMGUI test panel for the FBCross wrapper. Awake creates the FBCross instance,
 * Start reports an empty app id and any token already held, and OnGUI redraws a column of buttons
 * every frame. Each button starts an asynchronous FBCross call and passes one of the completion
 * methods below. Those methods parse the result, often as JSON through SimpleJSON, and write a
 * summary or the error into the shared response string. OnGUI shows response in a label on later
 * frames, so the last callback to finish wins; only Log In is drawn until FBCross reports a
 * logged-in session.
 */
using FBC.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FBCrossExample : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Target of GetMyFacebookPhotoComplete, which assigns the downloaded texture to it on success.
    /// </summary>
    public GUITexture myPhoto;
    public string facebookAppId;
    /// <summary>
    /// Passed only to ExtendAccessToken.
    /// </summary>
    public string appSecret;

    /// <summary>
    /// Created in Awake and used by every button and callback; Unity runs Awake before Start and
    /// OnGUI, so it is set before they read it.
    /// </summary>
    FBCross facebook;

    /// <summary>
    /// Vertical position of the current button; reset to 10 at the start of each OnGUI pass and
    /// advanced by cursorYInterval before each button after Log In.
    /// </summary>
    float cursorY;
    /// <summary>
    /// Text shown by the label in OnGUI; every completion callback except a successful photo
    /// download overwrites it, so it holds only the latest result.
    /// </summary>
    public string response = string.Empty;

    /// <summary>
    /// Row spacing: buttons are 30 pixels high, so this leaves a 10-pixel gap, putting Log Out at
    /// y=50, ExtendAccessToken at y=90, and so on.
    /// </summary>
    float cursorYInterval = 40f;

    #endregion Variables

    #region Methods

    public void Awake()
    {
        // Runs in Awake so the instance exists before Start reads its token; the two boolean flags
        // go to FBCross.Init unchanged.
        facebook = FBCross.Init(facebookAppId, "http://www.sample-author.example", true, false);
    }

    public void Start()
    {
        // Only logs; execution continues, and the instance created in Awake keeps whatever id was
        // set.
        if (string.IsNullOrEmpty(facebookAppId))
        {
            Debug.LogError("FacebookTest.facebookAppId : facebookAppId can Not NULL");
        }

        // A session counts as already held only when a token is present and its expiry differs
        // from DateTime.MinValue, the default value of an unset DateTime.
        if (facebook.AccessToken != null && facebook.ExpiresIn != DateTime.MinValue)
        {
            response = string.Format("Access Token : {0}\nExpires In:{1}", facebook.AccessToken, facebook.ExpiresIn);
        }
    }

    void OnGUI()
    {
        // Drawn first, starting at x=150 to the right of the button column and spanning the rest
        // of the screen.
        GUI.Label(new Rect(150, 10, Screen.width - 150, Screen.height), response);

        cursorY = 10;

        if (GUI.Button(new Rect(10, cursorY, 90, 30), "Log In"))
        {
            // The outcome reaches LoginComplete asynchronously, so the label changes only on a
            // later frame.
            facebook.LogIn(new string[] { "publish_actions", "user_friends", "user_photos", "email" }, LoginComplete);
        }

        // Returning here hides every other button until login; because OnGUI runs every frame,
        // they appear on the first frame after IsLoggedIn becomes true.
        if (!facebook.IsLoggedIn)
        {
            return;
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 90, 30), "Log Out"))
        {
            facebook.LogOut();
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 150, 30), "ExtendAccessToken"))
        {
            facebook.ExtendAccessToken(appSecret, OnExtendTokenComplete);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 150, 30), "IsSessionValidOnFacebook"))
        {
            facebook.IsSessionValidOnFacebook(OnIsSessionValidOnFacebookComplete);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 130, 30), "GetMyFacebookInfo"))
        {
            facebook.GetMyFacebookInfo(GetMyFacebookInfoComplete);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 140, 30), "GetMyFacebookId"))
        {
            facebook.GetMyFacebookId(GetFacebookIdComplete);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 140, 30), "GetMyFacebookName"))
        {
            facebook.GetMyFacebookName(GetMyFacebookNameComplete);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 150, 30), "GetMyFacebookFriendGamePlayerList"))
        {
            facebook.GetMyFacebookFriendGamePlayerList(GetMyFacebookFriendGamePlayerListComplete);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 150, 30), "GetMyFacebookPhoto"))
        {
            // Asks FBCross for a 50 by 50 picture; the result is read as a texture rather than
            // text.
            facebook.GetMyFacebookPhoto(GetMyFacebookPhotoComplete, 50, 50);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 180, 30), "GetInvatableFriends"))
        {
            facebook.GetInvatableFriends(GetInvitableFriendsComplete, 10);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 150, 30), "PostOnMyWall"))
        {
            // The callback parses the returned JSON only for the new post's id.
            facebook.PostMessageOnMyWall("This is post message From Unity3d", "www.unity3d.com", null, PostMessageOnMyWallComplete);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 150, 30), "PostPhotoOnMyWall"))
        {
            // The capture happens synchronously in this click frame; since camera.Render draws
            // only the main camera's view, the IMGUI buttons and label are not in the PNG.
            facebook.PostPhotoOnMyWall(TakeScreenShot(), PostPhotoOnMyWallComplete, "This photo has been post from Unity3d");
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 150, 30), "GetEmail"))
        {
            facebook.GetMyEmail(OnGetEmailComplete);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 150, 30), "IsPermissionsGranted"))
        {
            // user_birthday is not among the permissions requested at login, so this check can
            // report it as not granted; the next button passes the same permission to
            // GetNewPermissionIfNotExist.
            facebook.IsPermissionsGranted(new string[] { "user_birthday" }, OnIsPermissionGranted);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 150, 30), "Get New Permission"))
        {
            facebook.GetNewPermissionIfNotExist("user_birthday", OnGetNewPermissionIfNotExist);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 150, 30), "Feed Request"))
        {
            // Named arguments keep the parameters matched. Empty strings stand for fields this demo
            // leaves unset.
            facebook.FeedRequest(link: "www.sample-author.example",
                                 linkName: "linkName",
                                 linkCaption: "linkCaption",
                                 linkDescription: "linkDescripton",
                                 picture: "http://www.sample-author.example/resume/images/fuwp.png",
                                 mediaSource: string.Empty,
                                 to: string.Empty,
                                 callBackAction: FeedRequestComplete);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 150, 30), "App Request"))
        {
            // Only message and objectID carry values; every other option is passed as null or an
            // empty string.
            facebook.AppRequest(message: "Message",
                                to: null,
                                filters: null,
                                excludeIds: null,
                                maxRecipients: null,
                                title: string.Empty,
                                data: string.Empty,
                                actionType: string.Empty,
                                objectID: "send",
                                callBackAction: OnAppRequest);
        }

        cursorY += cursorYInterval;
        if (GUI.Button(new Rect(10, cursorY, 90, 30), "Exit"))
        {
            // Application.Quit has no effect when running inside the Unity editor.
            Application.Quit();
        }
    }

    /// <summary>
    /// Reads the token state back from facebook rather than from the result, so it shows whatever
    /// FBCross stored after the extension.
    /// </summary>
    public void OnExtendTokenComplete(FBCrossResult fbCrossResult)
    {
        // This callback tests IsSuccess, while most others compare RequestStatus with Success.
        if (fbCrossResult.IsSuccess)
        {
            response = string.Empty;
            response += string.Format("Is Logged In : {0}\n", facebook.IsLoggedIn);
            response += string.Format("Access Token : {0}\n", facebook.AccessToken);
            response += string.Format("Expires Date : {0}\n", facebook.ExpiresIn);
        }
        else
        {
            response = fbCrossResult.Error;
        }
    }

    public void OnIsSessionValidOnFacebookComplete(bool isValid)
    {
        response = "Is Session Valid : " + isValid;
    }

    public void OnGetEmailComplete(FBCrossResult fbCrossResult)
    {
        response = fbCrossResult.IsSuccess ? fbCrossResult.Text : fbCrossResult.Error;
    }

    public void OnAppRequest(FBCrossResult fbCrossResult)
    {
        if (fbCrossResult.RequestStatus == FBCrossResult.RequestCompleteStatus.Success)
        {
            response = fbCrossResult.Text;
        }
        else
        {
            response = fbCrossResult.Error;
        }
    }

    public void OnGetNewPermissionIfNotExist(FBCrossResult fbCrossResult)
    {
        if (fbCrossResult.RequestStatus == FBCrossResult.RequestCompleteStatus.Success)
        {
            response = fbCrossResult.Text;
        }
        else
        {
            response = fbCrossResult.Error;
        }
    }

    /// <summary>
    /// Builds one line per permission, e.g. "user_birthday : False"; a null dictionary is treated
    /// as a failed check and replaced by a hint, and an empty one leaves response empty.
    /// </summary>
    public void OnIsPermissionGranted(Dictionary<string, bool> result)
    {
        string tempResponse = string.Empty;
        if (result != null)
        {
            foreach (KeyValuePair<string, bool> item in result)
            {
                tempResponse += string.Format("{0} : {1}\n", item.Key, item.Value);
            }
        }
        else
        {
            tempResponse = "Error Occur.You can send request manually.(use me/permssions)";
        }
        response = tempResponse;
    }

    /// <summary>
    /// Like OnExtendTokenComplete, the success branch reports the state held by facebook, not
    /// fields of the result.
    /// </summary>
    public void LoginComplete(FBCrossResult fbCrossResult)
    {
        if (fbCrossResult.RequestStatus == FBCrossResult.RequestCompleteStatus.Success)
        {
            response = string.Empty;
            response += string.Format("Is Logged In : {0}\n", facebook.IsLoggedIn);
            response += string.Format("Access Token : {0}\n", facebook.AccessToken);
            response += string.Format("Expires Date : {0}\n", facebook.ExpiresIn);
        }
        else
        {
            response = fbCrossResult.Error;
        }
    }

    public void GetMyFacebookInfoComplete(FBCrossResult fBCrossResult)
    {
        if (fBCrossResult.RequestStatus == FBCrossResult.RequestCompleteStatus.Success)
        {
            // The raw response text is parsed as one JSON object and read by key below.
            SimpleJSON.JSONNode data = SimpleJSON.JSONNode.Parse(fBCrossResult.Text);
            response = string.Empty;
            response += string.Format("Id: {0}\n", data["id"]);
            response += string.Format("Name: {0}\n", data["name"]);
            // ToString keeps the JSON escaping, so Replace strips the backslashes and escaped
            // slashes (\/) display as plain slashes.
            response += string.Format("Link: {0}\n", data["link"].ToString().Replace("\\", string.Empty));
            response += string.Format("First Name: {0}\n", data["first_name"]);
            response += string.Format("Last Name: {0}\n", data["last_name"]);
            // hometown and location are nested objects; any exception while reading them is only
            // logged, and the lines already appended stay in response.
            try
            {
                response += string.Format("HomeTown Id : {0}\n", data["hometown"]["id"]);
                response += string.Format("HomeTown Name : {0}\n", data["hometown"]["name"]);
                response += string.Format("Location Id : {0}\n", data["location"]["id"]);
                response += string.Format("Location Name : {0}\n", data["location"]["name"]);
            }
            catch (Exception exp) { Debug.Log(exp.Message); }
        }
        else
        {
            response = fBCrossResult.Error;
        }
    }

    public void GetFacebookIdComplete(FBCrossResult fBCrossResult)
    {
        if (fBCrossResult.RequestStatus == FBCrossResult.RequestCompleteStatus.Success)
        {
            SimpleJSON.JSONNode data = SimpleJSON.JSONNode.Parse(fBCrossResult.Text);
            response = string.Empty;
            response += string.Format("{0}: {1}", "Facebook Id", data["id"]);
        }
        else
        {
            response = fBCrossResult.Error;
        }
    }

    public void GetMyFacebookNameComplete(FBCrossResult fBCrossResult)
    {
        if (fBCrossResult.RequestStatus == FBCrossResult.RequestCompleteStatus.Success)
        {
            SimpleJSON.JSONNode data = SimpleJSON.JSONNode.Parse(fBCrossResult.Text);
            response = string.Empty;
            response += string.Format("{0}: {1}", "Facebook Name", data["name"]);
        }
        else
        {
            response = fBCrossResult.Error;
        }
    }

    public void PostMessageOnMyWallComplete(FBCrossResult fBCrossResult)
    {
        if (fBCrossResult.RequestStatus == FBCrossResult.RequestCompleteStatus.Success)
        {
            SimpleJSON.JSONNode data = SimpleJSON.JSONNode.Parse(fBCrossResult.Text);
            response = string.Empty;
            response += string.Format("{0} :{1}", "Post Id", data["id"]);
        }
        else
        {
            response = fBCrossResult.Error;
        }
    }

    public void GetMyFacebookFriendGamePlayerListComplete(FBCrossResult fBCrossResult)
    {
        if (fBCrossResult.RequestStatus == FBCrossResult.RequestCompleteStatus.Success)
        {
            SimpleJSON.JSONNode data = SimpleJSON.JSONNode.Parse(fBCrossResult.Text);
            response = string.Empty;
            // Appends pic_square, name and uid for each element of the data array as a block
            // followed by a blank line; an empty array leaves response empty.
            foreach (SimpleJSON.JSONNode friend in data["data"].AsArray)
            {
                response += string.Format("Friend Picture Url : {0}\n", friend["pic_square"].ToString().Replace("\\", string.Empty));
                response += string.Format("Friend Name: {0}\n", friend["name"]);
                response += string.Format("Friend Facebook Id: {0}\n", friend["uid"]);
                response += "\n";
            }
        }
        else
        {
            response = fBCrossResult.Error;
        }
    }

    public void FeedRequestComplete(FBCrossResult fBCrossResult)
    {
        if (fBCrossResult.RequestStatus == FBCrossResult.RequestCompleteStatus.Success)
        {
            response = fBCrossResult.Text;
        }
        else
        {
            response = fBCrossResult.Error;
        }
    }

    public void GetInvitableFriendsComplete(FBCrossResult fBCrossResult)
    {
        if (fBCrossResult.RequestStatus == FBCrossResult.RequestCompleteStatus.Success)
        {
            response = fBCrossResult.Text;
        }
        else
        {
            response = fBCrossResult.Error;
        }
    }

    public void GetMyFacebookPhotoComplete(FBCrossResult fBCrossResult)
    {
        if (fBCrossResult.RequestStatus == FBCrossResult.RequestCompleteStatus.Success)
        {
            // Success assigns only the texture and leaves response unchanged.
            myPhoto.texture = fBCrossResult.Texture;
        }
        else
        {
            response = fBCrossResult.Error;
        }
    }

    public void PostPhotoOnMyWallComplete(FBCrossResult fBCrossResult)
    {
        if (fBCrossResult.RequestStatus == FBCrossResult.RequestCompleteStatus.Success)
        {
            SimpleJSON.JSONNode data = SimpleJSON.JSONNode.Parse(fBCrossResult.Text);
            response = string.Empty;
            response += string.Format("{0} :{1}", "Post Id", data["id"]);
        }
        else
        {
            response = fBCrossResult.Error;
        }
    }

    /// <summary>
    /// Renders the main camera once into a screen-sized RenderTexture with a 24-bit depth buffer,
    /// copies the pixels into an RGB24 Texture2D without mipmaps, and returns them encoded as PNG.
    /// </summary>
    public byte[] TakeScreenShot()
    {
        Camera camera = Camera.main;
        int width = Screen.width;
        int height = Screen.height;
        RenderTexture rt = new RenderTexture(width, height, 24);
        // The camera must target rt before Render, and rt must be the active target before
        // ReadPixels, because ReadPixels copies from the active render target.
        camera.targetTexture = rt;
        Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
        camera.Render();
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        // Resetting both targets to null sends rendering back to the screen before rt is
        // destroyed; the Texture2D is destroyed only after EncodeToPNG has produced the bytes.
        camera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);
        byte[] bytes = screenShot.EncodeToPNG();
        Destroy(screenShot);

        return bytes;
    }

    #region Me Request

    /// <summary>
    /// Unlike the FBCross calls in OnGUI, these helpers go through RequestGet directly, and the
    /// callback may be null.
    /// </summary>
    public void GetMyFacebookInfo(Action<FBCrossResult> callAction = null)
    {
        // A null parameter dictionary sends the request without a fields list.
        facebook.RequestGet(function: "me",
                            parametres: null,
                            callBackAction: callAction);
    }

    public void GetMyFacebookId(Action<FBCrossResult> callAction = null)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // Limits the reply to the id field, the only key GetFacebookIdComplete reads.
        parameters["fields"] = "id";

        facebook.RequestGet(function: "me",
                            parametres: parameters,
                            callBackAction: callAction);
    }

    public void GetMyFacebookPhoto(Action<FBCrossResult> callAction = null)
    {
        // Unlike the button, which calls GetMyFacebookPhoto on FBCross with a 50 by 50 size, this
        // sends no size parameters.
        facebook.RequestGet(function: "me/picture",
                            parametres: null,
                            callBackAction: callAction);
    }

    #endregion Me Request

    #endregion Methods
}
