/*
 * Destroys its GameObject destroyTime seconds after Awake runs.
 */
using UnityEngine;

public class ObjectDestroyer : MonoBehaviour {

	public float destroyTime;

	void Awake() {
		Destroy (gameObject, destroyTime);
	}
}
