/*
 * Each update, this effector snaps the selected verlet points back to their initial positions,
 * which are stored locally and mapped to world space through the structure's transform.
 */
using System.Linq;
using UnityEngine;

public class ResetVerletPoints : VerletEffector {
	
	public override VerletAffectComponent AffectsComponents {
		get {
			return VerletAffectComponent.Points;
		}
	}
	
	/// <summary>
	/// Updates the effector for our elegant solution
	/// </summary>
	/// <param name="verlet">Verlet.</param>
	public override void UpdateEffector(VerletStructure verlet, VerletStructure.VerletModifier modifier)
	{
		// Case
		if(!enabled || verlet.points == null || verlet.initialPoints == null || 
		   verlet.points.Count != verlet.initialPoints.Count || modifier.points == null)
			return;
		
		var transform = verlet.transform;
		for(int i = 0; i < modifier.points.Count; i++) {
			// Indices outside the point list are skipped instead of throwing.
			if(modifier.points[i] < 0 || modifier.points[i] >= verlet.points.Count) continue;
			// Setting lastPos equal to pos leaves the point no implied verlet velocity, so it does
			// not drift after the snap.
			verlet.points[modifier.points[i]].pos = verlet.points[modifier.points[i]].lastPos = transform.TransformPoint(verlet.initialPoints[modifier.points[i]].pos);
		}
	}
}
