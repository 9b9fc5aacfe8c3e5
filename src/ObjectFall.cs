/*
 * Hands the Rigidbody over to physics simulation whenever a collision begins.
 */
using UnityEngine;

[RequireComponent (typeof (Rigidbody))]
public class ObjectFall : MonoBehaviour {
	// Object rigidbody
	Rigidbody rb;

	void Awake () {
		rb = GetComponent<Rigidbody> ();
	}

	void OnCollisionEnter (Collision col) {
		// Turning off kinematic mode lets gravity and forces move the object.
		rb.isKinematic = false;
	}
}
