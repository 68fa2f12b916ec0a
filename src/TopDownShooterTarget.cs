using UnityEngine;


/*
 * When a topdown user want to be able to lock their mouse for precision aiming, in the old days this would be simple.
 * 
 * Set a flag in Cursor.lockState to lock the mouse to the client --> game then would simply consume the raw movements of the mouse
 * Now that this feature is deprecated we have to imagine our own container rect area and consume the rough mouse location our selves
 */
[AddComponentMenu("BoundinBox Toolkit/Controllers/TopDownShooterTarget")]
public class TopDownShooterTarget : MonoBehaviour {
	// Reticule Movement
	public Camera reticuleCamera;
	public Vector2 reticuleSensitivity = new Vector2(30, 30);
	// Reticule effect (not in state cycling)
	public Transform origionator;
	public float origionatorPlaneOffset = 0;
	// Send messages
	public bool sendOnLockedCursor;
	// -- //
	public int reticuleSmoothing = 5; // Uses normal averaging to level out the mouse input, Number of old mouse positions to average
	// -- //
	private CursorLockMode cursorState;
	private Plane reticulePlane = new Plane(Vector3.up, 0);
	private Ray reticuleCameraRay;
	private Vector3 reticuleDiff;
	private Vector3[] reticuleDiffValues;
	private Vector3 reticuleScreenPosition = new Vector3();
	// -- //
	private void Start() {
		if (null == this.reticuleCamera) {
			this.reticuleCamera = Camera.main;
		}
	}
	private void Update() {
		// Mouse input
		if (Cursor.lockState == CursorLockMode.Locked) {
			this.UpdateMouse();
		}
		if (Input.GetButtonDown("Fire1") && Cursor.lockState == CursorLockMode.None) {
			Cursor.lockState = CursorLockMode.Locked;
			// The virtual reticule starts from where the real cursor was at the moment of locking.
			this.reticuleScreenPosition = Input.mousePosition;
			Cursor.visible = !(Cursor.lockState == CursorLockMode.Locked);
			Watch.Value("Cursor.visible", Cursor.visible);
		}
		if (Input.GetKeyDown("escape")) {
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = !(Cursor.lockState == CursorLockMode.Locked);
			Watch.Value("Cursor.visible", Cursor.visible);
		}
		// Cursor Comms
		if (Cursor.lockState != this.cursorState) {
			// This flips the cached state instead of copying lockState, so it stays in sync only
			// while there are just two modes.
			this.cursorState = this.cursorState == CursorLockMode.Locked ? CursorLockMode.None : CursorLockMode.Locked;
			if (this.origionator && this.sendOnLockedCursor) {
				this.origionator.gameObject.SendMessage("OnLockCursor", this.cursorState);
			}
		}
	}
	private void UpdateMouse() {
		Vector3 sample = new Vector3(
			Input.GetAxis("Mouse X") * this.reticuleSensitivity.x,
			Input.GetAxis("Mouse Y") * this.reticuleSensitivity.y,
			0
		);
		this.reticuleDiffValues = bbStatsUtility.AppendedAverage(out this.reticuleDiff, this.reticuleDiffValues, sample, this.reticuleSmoothing);
		// Clamping keeps the virtual cursor on screen, as the real cursor would be.
		this.reticuleScreenPosition.x = Mathf.Clamp(this.reticuleScreenPosition.x + this.reticuleDiff.x, 0f, Screen.width);
		this.reticuleScreenPosition.y = Mathf.Clamp(this.reticuleScreenPosition.y + this.reticuleDiff.y, 0f, Screen.height);
		this.reticuleScreenPosition.z = this.reticuleCamera.nearClipPlane;
		this.reticuleCameraRay = this.reticuleCamera.ScreenPointToRay(this.reticuleScreenPosition);
		// The aiming plane is horizontal at the originator's height minus the offset, or at y =
		// -offset when there is no originator.
		this.reticulePlane.distance = this.origionatorPlaneOffset - (null == this.origionator ? 0 : this.origionator.transform.position.y);
		float reticuleCameraRayTravel;
		// When the ray misses the plane, the reticule keeps its last position.
		if (this.reticulePlane.Raycast(this.reticuleCameraRay, out reticuleCameraRayTravel)) {
			this.transform.position = this.reticuleCameraRay.GetPoint(reticuleCameraRayTravel);
		}
	}
}
