using UnityEngine;

/// <summary>
/// Camera used to display NGUI stuff at the specified world position.
/// </summary>

[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
	/// <summary>
	/// Camera used to determine where to position the children.
	/// </summary>

	public Camera sourceCamera;

	/// <summary>
	/// Target object transform used to determine where to position the children.
	/// </summary>
	
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1.0f;

	Camera mCam;

	void Start ()
	{
		mCam = GetComponent<Camera>();
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			if (topLeft.gameObject.activeInHierarchy)
			{
				var tl = sourceCamera.WorldToScreenPoint(topLeft.position);
				var br = sourceCamera.WorldToScreenPoint(bottomRight.position);
				// Normalized viewport rect. Screen y grows upward, so br.y is the bottom edge. On
				// a 1000x500 screen, tl (100,400) and br (300,100) give (0.1, 0.2, 0.2, 0.6).
				var camRect = new Rect(tl.x / Screen.width, br.y / Screen.height, (br.x- tl.x) / Screen.width, (tl.y-br.y) / Screen.height);
			
				// Orthographic size shrinks with the rect height, so content keeps its scale.
				var camheight = fullSize * camRect.height;
			
				if (camRect != mCam.rect)
					mCam.rect = camRect;
				if (mCam.orthographicSize != camheight)
					mCam.orthographicSize = camheight;
				mCam.enabled = true;
			}

			else
			{
				mCam.enabled = false;
			}
		}
	}
}
