/*
 * Fades in, waits splashDuration seconds after the fade completes, then fades out and loads the
 * menu scene. StartGame is invoked by name.
 */
using CardGames;
using UnityEngine;

public class SplashManagerScript : MonoBehaviour {

    public float splashDuration = 3;

    // Use this for initialization
    void Start () {
        CameraFade.StartAlphaFade(Common.fadeColor, true, 0.5f, 0.5f, () => { Invoke("StartGame", splashDuration); });

    }

    void StartGame() {

        CameraFade.StartAlphaFade(Common.fadeColor, false, 1, 0, () => { Application.LoadLevel("MenuScene"); });

    }
}
