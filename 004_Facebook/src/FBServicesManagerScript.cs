/*
 * Fetches the list of games for one platform from a web service, then downloads each game's image
 * and hands the finished list to a callback. GetGames is an iterator, so the caller must run it
 * with StartCoroutine. It polls each request once per frame and parses the JSON with MiniJSON into
 * FBGame objects. It then fetches the images one at a time in list order. The singleton creates
 * its own host object on first access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DordaNixServicesManagerScript : MonoBehaviour
{
    private const int PLATFORM_ID = 4;
    private static DordaNixServicesManagerScript _singleton;
    private string _apiPath = "http://gameservices.example/";

    public static DordaNixServicesManagerScript singleton
    {
        get 
        {
            // The first access builds a new GameObject with this component attached, and later
            // calls return that same instance.
            if (_singleton == null)
            {
                var gameObject = new GameObject();
                _singleton = gameObject.AddComponent<DordaNixServicesManagerScript>();
                gameObject.name = "DordaNixServicesManagerScriptSingleton";
            }

            return _singleton;
        }
    }

    public IEnumerator GetGames(Action<List<FBGame>> callback)
    {
        var web = new WWW(string.Format("{0}api/Platforms/{1}", this._apiPath, PLATFORM_ID));

        do
        {
            yield return null;
        }
        while (!web.isDone);

        // The body is parsed only when the request reported no error; otherwise platform stays
        // null.
        var platform = string.IsNullOrEmpty(web.error) ? MiniJSON.Json.Deserialize(web.text) as Dictionary<string, object> : null;
        // A failed request or a body that is not an object gives an empty list.
        if (platform == null)
        {
            callback(new List<FBGame>());
            yield break;
        }
        var gamesDict = platform["Giochi"] as List<object>;
        var fbGames = new List<FBGame>();

        foreach (var i in gamesDict)
        {
            var gameDictionary = i as Dictionary<string, object>;
            // Id is parsed with int.Parse from its text form, so it works whatever boxed numeric
            // type the parser produced.
            var game = new FBGame
            {
                id = int.Parse(gameDictionary["Id"].ToString()), 
                name = gameDictionary["Name"].ToString(), 
                description = gameDictionary["Description"].ToString(),
                url = gameDictionary["Url"].ToString()
            };

            fbGames.Add(game);
        }

        foreach (var g in fbGames)
        {
            // Images load one after another, each by the game's id, and the callback runs only
            // after all of them are done.
            web = new WWW(string.Format("{0}Image/Index/{1}", this._apiPath, g.id));

            do
            {
                yield return null;
            }
            while (!web.isDone);

            g.image = web.texture;
        }

        callback(fbGames);
    }
}

public class FBGame
{
    public int id { get; set; }
    public string name { get; set; }
    public string description { get; set; }
    public string url { get; set; }
    public Texture2D image { get; set; }
}
