/*
 * Subscribes to a login event on a persistent singleton in Start and unsubscribes in OnDestroy;
 * TestButton starts a Facebook login, and the event handler casts its result to Giocatore and
 * shows its StandardAvatar in img.
 */
using UnityEngine;
using UnityEngine.UI;

public class FBCrossTest : MonoBehaviour {

    public Image img;

	// Use this for initialization
	void Start () {
        UnitySingletonPersistent<DordaNixUniversalServerScript>.singleton.OnLoginCompleted += singleton_OnLoginCompleted;

	}

    void OnDestroy() {
        if (!Common.isApplicationClosing)
            UnitySingletonPersistent<DordaNixUniversalServerScript>.singleton.OnLoginCompleted -= singleton_OnLoginCompleted;
    }

    private void singleton_OnLoginComplete(string data)
    {
    }

    private void singleton_OnLoginCompleted(object result)
    {
        // The as-cast yields null when the result is not a Giocatore.
        Giocatore info = result as Giocatore;
        img.sprite = info.StandardAvatar;
    }

    public void TestButton()
    {
       UnitySingletonPersistent<DordaNixUniversalServerScript>.singleton.Login(TipoLogin.FACEBOOK, null, null, null);
    }
}
