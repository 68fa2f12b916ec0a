/*
 * On Awake, moves this transform under the given parent and then sets its local position and local
 * Euler rotation.
 */
using UnityEngine;

public class Reparent : MonoBehaviour {
	public Transform			parent;
	public Vector3				localPosition;
	public Vector3				localRotation;

	void Awake () {
		transform.parent		= parent;
		transform.localPosition	= localPosition;
		transform.localEulerAngles	= localRotation;
	}
}
