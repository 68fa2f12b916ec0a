/*
 * Each frame, moves this object back along a reference object's forward ray from where that ray
 * crosses a fixed plane, and draws a cube gizmo at the same point.
 */
using UnityEngine;

public class PlanarProject : MonoBehaviour {
	[SerializeField]
	private Transform _raycastReferenceObject;
	[SerializeField]
	private Vector3 _position = Vector3.zero;
	[SerializeField]
	private Vector3 _direction = Vector3.forward;
	[SerializeField]
	private float _distance = 10;

	void OnEnable(){
		// Falling back to this transform means the ray starts from the very object being moved.
		if (_raycastReferenceObject == null)
			_raycastReferenceObject = transform;
	}

	void Update(){
		transform.position = GetTargetPosition();
	}

	private Vector3 GetTargetPosition(){
		Plane plane = new Plane(_direction,_position);
		Ray ray = new Ray(_raycastReferenceObject.position,_raycastReferenceObject.forward);
		float enter;
		
		if (plane.Raycast(ray,out enter)){
			// Subtracting _distance steps back toward the ray origin: with enter 25 and distance
			// 10, the point lies 15 units along the ray.
			return ray.GetPoint(enter-_distance);
		}
		// Reached when the ray is parallel to the plane or the plane lies behind it.
		return _raycastReferenceObject.position;
		
	}

    private void OnDrawGizmos()
    {
		if (_raycastReferenceObject == null)
			return;

		Vector3 pos= GetTargetPosition();

		Gizmos.DrawCube(pos,Vector3.one);
    }
}
