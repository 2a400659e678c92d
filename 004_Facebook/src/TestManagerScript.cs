/*
 * Test hooks for buttons. One shows a popup with only the central button, since null callbacks
 * hide the other two. The other switches between portrait and landscape, and any other orientation
 * becomes portrait.
 */
using UnityEngine;
using UnityEngine.Events;
using CardGames.AI.Common;

public class TestManagerScript : MonoBehaviour
{

    public TestManagerScript() {
    }

    public void TestButton()
    {
        PopupScript.Instance().ShowPopup("messaggio", "titolo", null, "PROVA", null, null, centralButtonCallback, null);
    }

    void centralButtonCallback()
    {
        print("central button");
    }

    public void OrientationButton()
    {
        if (Screen.orientation == ScreenOrientation.Portrait)
            Screen.orientation = ScreenOrientation.Landscape;
        else
            Screen.orientation = ScreenOrientation.Portrait;
    }
}
