using System;
using System.Collections.Generic;
using System.Linq;
using FBC.Core;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

/// <summary>The Facebook Graph client through its own example screen, against the stand-in server.</summary>
public class FBCrossTests
{
    static FBCrossExample Screen(params string[] commands)
    {
        Fresh.Online();
        Fresh.Host("FBCrossExample", commands);
        return UnityEngine.Object.FindObjectOfType<FBCrossExample>();
    }

    /// <summary>
    /// Runs the GUI commands, then lets half a second of frames pass so the HTTP reply is in before
    /// the screen's response text is read. With no commands it only waits.
    /// </summary>
    static string Response(params string[] commands)
    {
        Fresh.Run(commands);
        Fresh.Run("wait 0.5");
        return UnityEngine.Object.FindObjectOfType<FBCrossExample>().response;
    }

    [Fact]
    public void LogInThroughTheDialogThenAskTheGraph()
    {
        Fresh.Start();
        var screen = Screen();
        // Before login the screen draws an empty label and a single Log In button.
        Assert.Equal(new[] { "label ", "button Log In" }, GUI.LastFrame);

        Assert.StartsWith("Is Logged In : True", Response("gui Log In"));
        Assert.Equal("Facebook Name: \"Mario Rossi\"", Response("gui GetMyFacebookName"));
        Assert.Equal("Facebook Id: \"10001\"", Response("gui GetMyFacebookId"));
        Response("gui GetMyFacebookPhoto");
        Assert.Equal(50, screen.myPhoto.texture.width);
        Assert.Contains("mario.rossi@example.com", Response("gui GetEmail"));
        Assert.Contains("Friend Name: \"Giulia Verdi\"", Response("gui GetMyFacebookFriendGamePlayerList"));
        // The reply is JSON whose data list holds ten invitable friends.
        Assert.Equal(10, ((List<object>)((Dictionary<string, object>)MiniJSON.Json.Deserialize(Response("gui GetInvatableFriends")))["data"]).Count);
        Assert.StartsWith("Post Id :\"10001_", Response("gui PostOnMyWall"));
        Assert.StartsWith("Post Id :\"10001_", Response("gui PostPhotoOnMyWall"));
        Assert.StartsWith("{\"post_id\":\"10001_", Response("gui Feed Request"));
        Assert.Equal("[\"10002\",\"10003\"]", MiniJSON.Json.Serialize(((Dictionary<string, object>)MiniJSON.Json.Deserialize(Response("gui App Request")))["to"]));
        Assert.Equal("Is Session Valid : True", Response("gui IsSessionValidOnFacebook"));

        Response("gui Log Out");
        Assert.False(FBCross.CurrentInstance.IsLoggedIn);
        // The label line is skipped; only the button row must be back to Log In.
        Assert.Equal(new[] { "button Log In" }, GUI.LastFrame.Skip(1));
    }

    [Fact]
    public void InitReadsTheSavedSessionUnlessExpiredOrOfAnotherApp()
    {
        Fresh.Start();
        Screen();
        Response("gui Log In");
        var token = FBCross.CurrentInstance.AccessToken;

        // The session was written to the prefs file at login, so a restart that reloads the file
        // finds the same token.
        Fresh.Restart();
        Screen();
        Assert.Equal(token, FBCross.CurrentInstance.AccessToken);
        Assert.StartsWith("Access Token : " + token, Response());
        Assert.Equal("Facebook Id: \"10001\"", Response("gui GetMyFacebookId"));

        // A saved session is the app id, the token and the expiry time joined by '|'. One that
        // expired an hour ago is dropped at start and its key is emptied.
        PlayerPrefs.SetString("FB_LoginInfo", Scenes.FacebookAppId + "|" + token + "|" + DateTime.UtcNow.AddHours(-1));
        PlayerPrefs.Save();
        Fresh.Restart();
        Screen();
        Assert.False(FBCross.CurrentInstance.IsLoggedIn);
        Assert.Equal("", PlayerPrefs.GetString("FB_LoginInfo"));

        // An unexpired session saved under another app id is refused too. The next login opens the
        // dialog with this app's client_id and saves a session under it.
        PlayerPrefs.SetString("FB_LoginInfo", "another-app|" + token + "|" + DateTime.UtcNow.AddHours(1));
        PlayerPrefs.Save();
        Fresh.Restart();
        Screen();
        Assert.False(FBCross.CurrentInstance.IsLoggedIn);
        Response("gui Log In");
        Assert.Contains(Fresh.Printed, l => l.StartsWith("[web view]") && l.Contains("client_id=" + Scenes.FacebookAppId + "&"));
        Assert.StartsWith(Scenes.FacebookAppId + "|", PlayerPrefs.GetString("FB_LoginInfo"));
    }

    [Fact]
    public void PermissionsTokensAndRequestsOutsideASession()
    {
        Fresh.Start();
        var screen = Screen();
        var answers = new List<string>();
        // Before login, these calls answer through their callback with an error text.
        FBCross.CurrentInstance.GetMyFacebookInfo(r => answers.Add(r.Error));
        FBCross.CurrentInstance.FeedRequest(link: "x", callBackAction: r => answers.Add(r.Error));
        Assert.Equal(new[] { "First use LogIn() function", "First use LogIn() function" }, answers);

        Response("gui Log In");
        Assert.Equal("user_birthday : False\n", Response("gui IsPermissionsGranted"));
        Response("gui Get New Permission");
        Assert.Contains(Fresh.Printed, l => l.StartsWith("[web view]") && l.Contains("scope=user_birthday&auth_type=rerequest"));
        Assert.Equal("user_birthday : True\n", Response("gui IsPermissionsGranted"));

        var token = FBCross.CurrentInstance.AccessToken;
        Assert.StartsWith("Is Logged In : True", Response("gui ExtendAccessToken"));
        Assert.NotEqual(token, FBCross.CurrentInstance.AccessToken);
        Assert.Contains(FBCross.CurrentInstance.AccessToken, PlayerPrefs.GetString("FB_LoginInfo"));
        Assert.Throws<ArgumentException>(() => FBCross.CurrentInstance.ExtendAccessToken(""));

        // a reply in another format (the later Graph versions' JSON) leaves the session as it was
        token = FBCross.CurrentInstance.AccessToken;
        var graph = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
        graph.MapGet("/v2.2/oauth/access_token", () => "{\"access_token\":\"other\",\"token_type\":\"bearer\",\"expires_in\":5183944}");
        graph.StartAsync().Wait();
        Fresh.Against(graph.Urls.First(), () => Response("gui ExtendAccessToken"));
        graph.StopAsync().Wait();
        Assert.Equal(token, FBCross.CurrentInstance.AccessToken);
        Assert.Contains(token, PlayerPrefs.GetString("FB_LoginInfo"));

        // A token the server does not know makes the validity check false, and Graph calls then
        // show the HTTP status line as their response.
        FBCross.CurrentInstance.AccessToken = "not-a-token";
        Assert.Equal("Is Session Valid : False", Response("gui IsSessionValidOnFacebook"));
        Assert.Equal("400 Bad Request", Response("gui GetMyFacebookName"));
    }
}
