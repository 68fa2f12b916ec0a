/*
 * While enabled, switches the controller to a fixed dolly with its own smoothing rates; disabling
 * only clears the override flag.
 */
using UnityEngine;
using ZENRITOR;

public class CameraZoom : MonoBehaviour
{
	public float followDolly;
	public float smoothingPosition;
	public float smoothingDolly;
	public CameraController controller;

	void OnEnable() 
	{
		controller.useOverrideDolly = true;
		controller.overrideDolly = followDolly;
		controller.overrideSmoothPosition = smoothingPosition;
		controller.overrideSmoothDolly = smoothingDolly;
	}
	
	void OnDisable()
	{
		controller.useOverrideDolly = false;
	}
}
