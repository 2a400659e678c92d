/*
 * Provides a singleton, created on first use and kept across scene loads, whose two methods switch
 * ads off or on through WIN_Handler.EnableAds.
 */
using UnityEngine;

public class AdsManagerScript : MonoBehaviour {

    private static bool TEST = false;

    private static AdsManagerScript _singleton;
    public static AdsManagerScript singleton
    {
        get
        {
            // The first access builds a named GameObject that survives scene loads, so every later
            // access reuses that instance.
            if (_singleton == null)
            {
                GameObject gObject = new GameObject();
                _singleton = gObject.AddComponent<AdsManagerScript>();
                gObject.name = "AdsManagerScriptSingleton";
                DontDestroyOnLoad(gObject);
            }

            return _singleton;
        }
    }

    public void ClearAds()
    {
        WIN_Handler.EnableAds(false);
    }

    public void ShowAds(AdPosition position)
    {
        WIN_Handler.EnableAds(true);
    }
}
