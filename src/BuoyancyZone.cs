/*
 * Defines a box of water in the zone's local space and answers depth queries from BuoyancyPoints:
 * TestPoint grows the box by the sphere radius and reports how far the point plus radius lies
 * below the box top, or 0 outside. Each tested box is recorded for the green gizmos that
 * OnDrawGizmos draws and then clears.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuoyancyZone : MonoBehaviour
{
	public Bounds bounds;
	
	public static bool Get (Component component, out BuoyancyZone buoyancyZone)
	{
		buoyancyZone = component.GetComponent<BuoyancyZone>();
		return buoyancyZone != null;
	}
	
	private List<Bounds> bs = new List<Bounds>();
	private int bsFrame = -1;
	
	public float TestPoint (Vector3 point, float radius)
	{
		Bounds newBounds = new Bounds(bounds.center, bounds.size);
		newBounds.Expand(radius);
		// Stores the tested boxes of the current frame for gizmo drawing; the list is also cleared in OnDrawGizmos.
		if (bsFrame != Time.frameCount)
		{
			bs.Clear();
			bsFrame = Time.frameCount;
		}
		bs.Add(newBounds);
		
		if(newBounds.Contains(transform.InverseTransformPoint(point)))
		{
			return newBounds.max.y + transform.position.y - point.y + radius;
		}

		return 0;
	}
	
	private void OnDrawGizmos ()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		
		Gizmos.color = Color.blue;
		Gizmos.DrawWireCube(bounds.center, bounds.size);

		Gizmos.color = Color.green;
		bs.ForEach(b => 
		{ 
			Gizmos.DrawWireCube(b.center, b.size); 
		});
		bs.Clear();
	}
}
