// Stand-in of the device's web view that shows Facebook's login and dialog pages. Nobody taps in
// it: it loads the page through STANDIN_SERVER and follows its redirects until one goes to the
// given redirect URI, and hands back that URL.
using System;
using System.Net;
using System.Net.Http;
using UnityEngine;

public static class WebView
{
    static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

    /// <summary>The URL of the redirect to redirectUri, or null when the pages lead elsewhere or fail.</summary>
    public static string Open(string url, string redirectUri)
    {
        StandIn.Print("[web view] " + url);
        for (int hops = 0; hops < 10; hops++)
        {
            HttpResponseMessage response;
            try { response = client.GetAsync(WWW.Route(url)).Result; }
            catch (Exception e) { StandIn.Print("[web view] " + (e.InnerException?.Message ?? e.Message)); return null; }
            using (response)
            {
                var location = response.Headers.Location;
                if ((int)response.StatusCode < 300 || (int)response.StatusCode >= 400 || location == null) return null;
                url = location.IsAbsoluteUri ? location.OriginalString : new Uri(new Uri(url), location).ToString();
                if (url.StartsWith(redirectUri, StringComparison.Ordinal)) return url;
            }
        }
        return null;
    }
}
