/*
 * Copies the target's position onto this object on every physics step, keeping the two together.
 */
using UnityEngine;

public class KinematicGuard : MonoBehaviour
{
	public Transform _ConstrainTarget;
	
	private void FixedUpdate()
	{
		transform.position = _ConstrainTarget.position;
	}
}
