/*
 * Hides its GameObject deactivateTime seconds after each enable.
 */
using UnityEngine;

public class ObjectDeactivator : MonoBehaviour {

    public float deactivateTime;

	void OnEnable() {
        Invoke("deactive", deactivateTime);
	}

    void OnDisable() {
        // Because the pending call is cancelled on disable, enabling again starts a fresh delay.
        CancelInvoke("deactive");
    }

    public void deactive() {
        gameObject.SetActive(false);
    }
}
