/*
 * Floats a rigidbody by pushing up at two local points on each water body it has been given.
 * WaterAdd and WaterRemove maintain that list. In each FixedUpdate, every water body gives each
 * point an upward force scaled by the point's depth in a damping band around the plane, and damps
 * vertical and z-angular velocity. d1 and d2 hold the last computed factors.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Buoyancy : MonoBehaviour 
{
	public static bool Get(Component component, out Buoyancy buoyancy)
	{
		if (component != null)
			buoyancy = component.GetComponent<Buoyancy>();

		else
			buoyancy = null;

		return buoyancy != null;
	}

	/// <summary>
	/// Buoyancy points are in local space; worldPoint1 and worldPoint2 convert them on each access.
	/// </summary>
	public Vector3			buoyancyPoint1;
	public Vector3			buoyancyPoint2;

	public float			d1;
	public float			d2;
	
	public float			force = 100.0f;
	public float			drag = 1.0f;
	public float			dampDepth = 0.3f;

	public List<Water>		waterBodies = new List<Water>();

	public Vector3 worldPoint1	{ get { return transform.TransformPoint(buoyancyPoint1); } }
	public Vector3 worldPoint2	{ get { return transform.TransformPoint(buoyancyPoint2); } }

	public void WaterAdd(Water water)
	{
		// Only water flagged as waterBody is tracked, and each only once.
		if (water.waterBody && !waterBodies.Contains(water))
			waterBodies.Add(water);
	}

	public void WaterRemove(Water water)
	{
		waterBodies.RemoveAll(w => w == water);
	}


	void FixedUpdate()
	{
		if (waterBodies.Count > 0)
		{
			Ray		ray1 = new Ray(worldPoint1, Vector3.up);
			Ray		ray2 = new Ray(worldPoint2, Vector3.up);
			float	w1, w2;
			Vector3 velocity, angular;
			Plane	water;

			foreach (var waterbody in waterBodies)
			{
				water = waterbody.waterPlane;
				
				velocity = GetComponent<Rigidbody>().velocity;
				angular = GetComponent<Rigidbody>().angularVelocity;
				
				w1 = water.GetDistanceToPoint(ray1.origin);
				w2 = water.GetDistanceToPoint(ray2.origin);

				// The signed plane distance w becomes a 0..1 factor. With dampDepth 0.3, the force
				// is zero for w ≥ 1 and full for w ≤ 0.4, and w = 0.7 gives (-0.35 + 0.5) / 0.3 =
				// 0.5.
				d1 = w1 = Mathf.Clamp01(((-w1 * 0.5f) + 0.5f) / dampDepth);				// Buoyancy.
				
				// Each point removes a drag * 0.5 * fixedDeltaTime share of the vertical and
				// z-angular velocity, so the two points together apply the full share per water
				// body.
				velocity.y -= velocity.y * Mathf.Clamp01(drag * 0.5f * Time.fixedDeltaTime);// Linear Drag.
				angular.z -= angular.z * Mathf.Clamp01(drag * 0.5f * Time.fixedDeltaTime);	// Angular Drag.

				GetComponent<Rigidbody>().AddForceAtPosition(Vector3.up * force * w1, ray1.origin);
				Debug.DrawRay(ray1.origin, Vector3.up * force * w1, Color.green, Time.fixedDeltaTime);

				d2 = w2 = Mathf.Clamp01((-w2 * 0.5f + 0.5f) / dampDepth);

				velocity.y -= velocity.y * Mathf.Clamp01(drag * 0.5f * Time.fixedDeltaTime);// Linear Drag.
                angular.z -= angular.z * Mathf.Clamp01(drag * 0.5f * Time.fixedDeltaTime);	// Angular Drag.

				GetComponent<Rigidbody>().AddForceAtPosition(Vector3.up * force * w2, ray2.origin);
				Debug.DrawRay(ray2.origin, Vector3.up * force * w2, Color.green, Time.fixedDeltaTime);

				// Velocity is read fresh from the rigidbody in each iteration, so with several
				// water bodies the damping compounds once per body.
				GetComponent<Rigidbody>().velocity = velocity;
                GetComponent<Rigidbody>().angularVelocity = angular;
			}
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawLine(buoyancyPoint1, buoyancyPoint2);
		Gizmos.DrawCube(buoyancyPoint1, Vector3.one * 0.1f);
		Gizmos.DrawCube(buoyancyPoint2, Vector3.one * 0.1f);
		Gizmos.color = Color.black;
		// Black lines mark dampDepth above and below the segment between the two points.
		Gizmos.DrawLine(buoyancyPoint1 + Vector3.up * dampDepth, buoyancyPoint2 + Vector3.up * dampDepth);
		Gizmos.DrawLine(buoyancyPoint1 + Vector3.down * dampDepth, buoyancyPoint2 + Vector3.down * dampDepth);
	}
}
