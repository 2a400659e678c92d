/*
 * Turns its own object off in Awake, so it starts hidden.
 */
using UnityEngine;

public class DeactivateMe : MonoBehaviour {

    void Awake() {
        this.gameObject.SetActive(false);
    }


}
