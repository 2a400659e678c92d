using UnityEngine;

/// <summary>
/// A component kept across scene loads, reached through singleton: the live instance, else a new
/// GameObject with T added.
/// </summary>
public class UnitySingletonPersistent<T> : MonoBehaviour where T : Component
{
    private static T _singleton;

    public static T singleton
    {
        get
        {
            if (_singleton == null)
            {
                _singleton = FindObjectOfType<T>();

                if (_singleton == null)
                {
                    GameObject gObject = new GameObject();
                    gObject.name = typeof(T).Name + "Singleton";
                    _singleton = gObject.AddComponent<T>();
                }

                DontDestroyOnLoad(_singleton.gameObject);
            }

            return _singleton;
        }
    }

    private void OnApplicationQuit()
    {
        Common.isApplicationClosing = true;
    }
}
