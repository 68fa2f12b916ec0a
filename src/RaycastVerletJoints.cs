using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RaycastVerletJoints : VerletEffector {
	public LayerMask 			_mask;
	public List<Collider>       _ignoreColliders;
	public float 				overcast = 0;

	protected override void Reset ()
	{
		base.Reset ();
		// The result is discarded, so the mask is left unchanged.
		LayerMask.NameToLayer("Everything");
	}
	
	/// <summary>
	/// Override this method to properly initialize the functions on the given verlet
	/// </summary>
	/// <param name="verlet">Verlet.</param>
	public override void InitializeEffector (VerletStructure verlet, VerletStructure.VerletModifier modifier)
	{
		foreach(var id in modifier.joints) {
			// Skip the joint if the id is out of bounds
			if(verlet.joints == null || id >= verlet.joints.Count) continue;
			verlet.joints[id].onResolveJoint += OnRaycastResolve;
		}
	}
	
	private void OnRaycastResolve(VerletStructure.VerletJoint joint, VerletStructure verlet)
	{
		// Joints that cannot move are not raycast.
		if(joint.ImmovableJoint(verlet)) return;
		Vector3 direction;
		List<RaycastHit> hits;
		direction = (joint.GetP2(verlet).pos - joint.GetP1(verlet).pos).normalized;
		// Casts from point 1 toward point 2 over the joint length lengthened by overcast. For
		// example, length 2 with overcast 0.5 casts 3 units. Colliders in the ignore list are
		// dropped.
		hits = new List<RaycastHit>(Physics.RaycastAll(joint.GetP1(verlet).pos, direction, joint.length * (1 +  overcast), _mask).Where(c=>!_ignoreColliders.Contains(c.collider)));
		if(hits.Count > 0) {
			if(hits.Count > 1) {
				// RaycastAll gives no order, so hits are sorted nearest first.
				hits.Sort(CompareRayHits);
			}
			// Only a nearest hit beyond half the joint length pins point 2 at the hit. Setting
			// lastPos too stops any verlet velocity.
			if(hits[0].distance > joint.length * 0.5f)
				verlet.points[joint.index2].pos = verlet.points[joint.index2].lastPos = hits[0].point;
		}
	}
	
	private int CompareRayHits(RaycastHit hit1, RaycastHit hit2)
	{
		return hit1.distance.CompareTo(hit2.distance);
	}
	
	/// <summary>
	/// Draws a gizmo for the given effector
	/// </summary>
	/// <param name="verlet">Verlet.</param>
	public override void OnDrawGizmosEffector (VerletStructure verlet, VerletStructure.VerletModifier modifier)
	{
	}
}
