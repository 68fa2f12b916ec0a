/*
 * Holds how much wind an object blocks, from 0 to 1. Get looks it up on a component's object and
 * returns false for null or none.
 */
using UnityEngine;

public class WindOccluder : MonoBehaviour {
	public static bool Get(Component component, out WindOccluder occluder) {
		if(component == null) {
			occluder = null;
			return false;
		}
		
		occluder = component.GetComponent<WindOccluder>();
		
		return occluder != null;
	}
	
	[Range(0f, 1f)]
	public float occlusion = 1f;

	public float invOcclusion {
		get {
			return Mathf.Clamp01(1f - occlusion);
		}
	}
}
