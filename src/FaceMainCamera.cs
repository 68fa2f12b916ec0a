using UnityEngine;

/// <summary>
/// Turns the object's forward axis to point at the main camera every frame.
/// </summary>
public class FaceMainCamera : MonoBehaviour {
	Camera _camera;

	// Use this for initialization
	void Start () {
		// Camera.main is read once, so a camera swapped in later is not followed.
		_camera = Camera.main;
	}
	
	// Update is called once per frame
	void Update () {
		transform.LookAt(_camera.transform);
	}
}
