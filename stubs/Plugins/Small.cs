// Stand-ins of small plug-ins: CameraFade (waits the delay and the fade in game time, draws
// nothing), PlayerPrefsX (bools over PlayerPrefs), Reign's file dialog and message box (the file
// is the one the host picked), and AdBuddizBinding, an ad service that only prints each call.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;

public class CameraFade : MonoBehaviour
{
    public static void StartAlphaFade(Color newScreenOverlayColor, bool isFadeIn, float fadeDuration, float fadeDelay, Action OnFadeFinish = null)
    {
        var fade = FindObjectOfType<CameraFade>() ?? new GameObject("CameraFade").AddComponent<CameraFade>();
        fade.StartCoroutine(fade.Fade(fadeDelay + fadeDuration, OnFadeFinish));
    }

    IEnumerator Fade(float seconds, Action onFinish)
    {
        yield return new WaitForSeconds(seconds);
        if (onFinish != null) onFinish();
    }
}

public static class PlayerPrefsX
{
    public static bool GetBool(string name, bool defaultValue) { return PlayerPrefs.GetInt(name, defaultValue ? 1 : 0) == 1; }
    public static void SetBool(string name, bool value) { PlayerPrefs.SetInt(name, value ? 1 : 0); }
}

public static class AdBuddizBinding
{
    public enum ABLogLevel { Info, Error, Silent }
    public static void SetLogLevel(ABLogLevel level) { StandIn.Print("[ads] log level " + level); }
    public static void SetAndroidPublisherKey(string publisherKey) { StandIn.Print("[ads] publisher key " + publisherKey); }
    public static void CacheAds() { StandIn.Print("[ads] cache ads"); }
    public static void ShowAd() { StandIn.Print("[ads] show full-screen ad"); }
}

namespace Reign
{
    public enum FolderLocations { Pictures, Documents, Storage }

    public delegate void StreamLoadedCallbackMethod(Stream stream, bool succeeded);

    public static class StreamManager
    {
        /// <summary>The file the next dialog returns, as the user would pick it (the host's `pick`).</summary>
        public static string PickedFile;

        public static void LoadFileDialog(FolderLocations folderLocation, int maxWidth, int maxHeight, string[] fileTypes, StreamLoadedCallbackMethod streamLoadedCallback)
        {
            var file = PickedFile;
            PickedFile = null;
            bool ok = file != null && File.Exists(file) && fileTypes.Contains(Path.GetExtension(file).ToLowerInvariant());
            StandIn.Print("[file dialog] " + (ok ? file : "nothing picked"));
            streamLoadedCallback(ok ? File.OpenRead(file) : null, ok);
        }
    }

    public static class MessageBoxManager
    {
        public static void Show(string title, string message) { StandIn.Print("[message box] " + title + ": " + message); }
    }
}
