/*
 * Keeps this object at the offset from _parent that it had at Start, moving it every frame while
 * the parent is active in the hierarchy.
 */
using UnityEngine;

public class FakeParent : MonoBehaviour {
	
	[SerializeField]
	Transform _parent;
	
	Vector3 localPosition;
	Vector3 localEulerAngles;
	
	void Start(){
		localPosition = _parent.InverseTransformPoint(transform.position);
	}
			  
	void Update () {
		if (_parent != null && _parent.gameObject.activeInHierarchy){
			transform.position = _parent.TransformPoint(localPosition);
		}
	}
}
