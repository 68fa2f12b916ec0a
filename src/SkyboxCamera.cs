/*
 * Makes this camera follow a reference camera, Camera.main if none is set. It copies the
 * reference's local movement since Start scaled by positionScale, its local rotation and its field
 * of view.
 */
using UnityEngine;

public class SkyboxCamera : MonoBehaviour {
	public Camera referenceCamera;
	public float positionScale = 1f;
	public bool matchPosition = true;
	public bool matchRotation = true;
	// -- //
	private Vector3 _refInitialPosition;
	// -- //
	private void Start() {
		if (null == this.referenceCamera) {
			this.referenceCamera = Camera.main;
		}
		// The baseline is captured once, so only later movement of the reference shifts this
		// camera.
		this._refInitialPosition = this.referenceCamera.transform.localPosition;
	}
	private void LateUpdate() {
		if (this.matchPosition) {
			const float TO_PIXELS = 1;
			this.transform.localPosition = this.positionScale * TO_PIXELS * (this.referenceCamera.transform.localPosition - this._refInitialPosition);
		}
		if (this.matchRotation) {
			this.transform.localRotation = this.referenceCamera.transform.localRotation;
		}
		// Field of view is copied whatever the match flags are.
		this.GetComponent<Camera>().fieldOfView = this.referenceCamera.fieldOfView;
	}
}
