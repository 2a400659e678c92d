/*
 * Shows elapsed time as minutes:seconds, advancing once a second through a self-rescheduling Tick
 * while showTimer is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressRingScript : MonoBehaviour {

    [SerializeField]
    Text timeText;

    public bool showTimer = true;

    private int timeElapsed;

    // Use this for initialization
    void Start () {
        if (!showTimer)
            timeText.text = string.Empty;
	}

    public void StartTimeCounter() {
        if (showTimer) {
            // Cancels any pending Tick, so restarting does not run two chains at once.
            CancelInvoke("Tick");
            timeElapsed = 0;
            Tick();
        }

    }


    void Tick() {

        if (showTimer) {

            // Minutes are not padded: 125 seconds shows 2:05.
            timeText.text = string.Format("{0}:{1:00}", timeElapsed / 60, timeElapsed % 60);
            timeElapsed++;

            Invoke("Tick", 1);
        } else {
            timeText.text = string.Empty;
        }

    }
}
