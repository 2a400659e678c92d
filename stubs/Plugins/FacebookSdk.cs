// Stand-in of the Facebook Unity SDK: login through the web-view stand-in, Graph API calls over
// WWW (both reach Facebook, or STANDIN_SERVER when it is set), and the loader types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate(FBResult result);

    public enum HttpMethod { GET, POST, DELETE }

    public class FBResult
    {
        public FBResult(string text, string error = null) { Text = text; Error = error; }
        public string Text { get; private set; }
        public string Error { get; private set; }
    }

    public interface IFacebook
    {
        bool IsLoggedIn { get; }
    }

    public enum IfNotExist { AddNew, ReturnNull }

    public static class FBComponentFactory
    {
        public const string gameObjectName = "UnityFacebookSDKPlugin";
        static GameObject holder;

        public static T GetComponent<T>(IfNotExist ifNotExist = IfNotExist.AddNew) where T : MonoBehaviour
        {
            if (holder == null)
            {
                if (ifNotExist == IfNotExist.ReturnNull) return null;
                holder = new GameObject(gameObjectName);
                UnityEngine.Object.DontDestroyOnLoad(holder);
            }
            var c = holder.GetComponent<T>();
            if (c == null && ifNotExist == IfNotExist.AddNew) c = holder.AddComponent<T>();
            return c;
        }
    }

    public abstract class CompiledFacebookLoader : MonoBehaviour
    {
        protected abstract IFacebook fb { get; }

        /// <summary>Hands the platform object to FB, which then finishes its Init, and goes.</summary>
        void Start() { FB.Loaded((IOSFacebook)fb); Destroy(gameObject); }
    }

    /// <summary>The SDK's component: it runs the logins and the Graph requests as coroutines.</summary>
    public class IOSFacebook : MonoBehaviour, IFacebook
    {
        public bool IsLoggedIn { get { return !string.IsNullOrEmpty(FB.AccessToken); } }

        void InitDone() { FB.Ready(); }

        internal IEnumerator Login(string scope, FacebookDelegate callback)
        {
            yield return null;
            string redirect = "fbconnect://success";
            string url = string.Format("https://m.facebook.com/dialog/oauth?client_id={0}&redirect_uri={1}&response_type=token&scope={2}",
                FB.AppId, Uri.EscapeDataString(redirect), Uri.EscapeDataString(scope ?? ""));
            string answer = WebView.Open(url, redirect);
            var pairs = Pairs(answer);
            if (!pairs.TryGetValue("access_token", out var token))
            {
                callback?.Invoke(new FBResult(answer, pairs.TryGetValue("error_msg", out var msg) ? msg : "Login cancelled or failed"));
                yield break;
            }
            FB.AccessToken = token;
            var me = new WWW(Graph("/me?fields=id"));
            yield return me;
            if (string.IsNullOrEmpty(me.error))
                FB.UserId = MiniJSON.Json.Deserialize(me.text) is Dictionary<string, object> d && d.TryGetValue("id", out var id) ? id.ToString() : "";
            callback?.Invoke(string.IsNullOrEmpty(me.error) ? new FBResult(answer) : new FBResult(me.text, me.error));
        }

        internal IEnumerator Api(string query, HttpMethod method, FacebookDelegate callback)
        {
            var www = method == HttpMethod.GET ? new WWW(Graph(query)) : new WWW(Graph(query), new byte[0], null);
            yield return www;
            callback?.Invoke(new FBResult(www.text, string.IsNullOrEmpty(www.error) ? null : www.error));
        }

        static string Graph(string query)
        {
            return "https://graph.facebook.com" + (query.StartsWith("/") ? "" : "/") + query + (query.Contains("?") ? "&" : "?") + "access_token=" + Uri.EscapeDataString(FB.AccessToken ?? "");
        }

        static Dictionary<string, string> Pairs(string url)
        {
            var d = new Dictionary<string, string>();
            int start = url == null ? -1 : url.IndexOfAny(new[] { '#', '?' });
            if (start < 0) return d;
            foreach (var pair in url.Substring(start + 1).Split('&', '#', '?'))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                if (kv.Length == 2) d[Uri.UnescapeDataString(kv[0])] = Uri.UnescapeDataString(kv[1]);
            }
            return d;
        }
    }

    public static class FB
    {
        /// <summary>The app's id, as the SDK's settings would hold it.</summary>
        public static string AppId = "scopa-standin";
        public static string AccessToken { get; internal set; }
        public static string UserId { get; internal set; }
        public static bool IsLoggedIn { get { return !string.IsNullOrEmpty(AccessToken); } }

        static IOSFacebook Sdk;

        /// <summary>Creates the project's loader of this platform, whose fb is then what FB uses.</summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            // onHideUnity and authResponse are ignored in this stub, while the SDK can call
            // onHideUnity with false and then true when its web dialogs hide the game and show it
            // again.
            new GameObject("FacebookLoader").AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Facebook.IOSFacebookLoader")).First(t => t != null));
            ready = onInitComplete;
        }

        internal static void Loaded(IOSFacebook sdk) { Sdk = sdk; sdk.Invoke("InitDone", 0); }

        static InitDelegate ready;
        internal static void Ready() { var r = ready; ready = null; r?.Invoke(); }

        public static void Login(string scope = "", FacebookDelegate callback = null) { Sdk.StartCoroutine(Sdk.Login(scope, callback)); }

        public static void Logout() { AccessToken = null; UserId = null; }

        public static void API(string query, HttpMethod method, FacebookDelegate callback = null) { Sdk.StartCoroutine(Sdk.Api(query, method, callback)); }
    }

    public static class Util
    {
        /// <summary>The profile's top-level values, as text.</summary>
        public static Dictionary<string, string> DeserializeJSONProfile(string response)
        {
            var profile = MiniJSON.Json.Deserialize(response) as Dictionary<string, object> ?? new Dictionary<string, object>();
            return profile.Where(p => p.Value != null && !(p.Value is IDictionary) && !(p.Value is IList))
                .ToDictionary(p => p.Key, p => p.Value.ToString());
        }

        /// <summary>The Graph query whose answer holds the URL of the user's picture.</summary>
        public static string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
        {
            var query = "/" + facebookID + "/picture?redirect=false";
            if (width.HasValue) query += "&width=" + width;
            if (height.HasValue) query += "&height=" + height;
            if (type != null) query += "&type=" + type;
            return query;
        }

        public static string DeserializePictureURLString(string response)
        {
            var answer = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
            return (answer?["data"] as Dictionary<string, object>)?["url"] as string;
        }
    }
}
