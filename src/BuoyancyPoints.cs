/*
 * Floats a rigidbody by treating each listed point as a sphere. Every physics step it measures how
 * deep each sphere sits, below a flat water level or inside a BuoyancyZone when zones are on, and
 * turns that depth into a spherical-cap volume and wetted area. Each sphere with volume gets
 * density-based lift plus velocity drag at its world position, and the wetted share of all sphere
 * area damps angular velocity. Start must run first to cache the rigidbody and transform and copy
 * smoothing into each point.
 */
using System;
using UnityEngine;

[AddComponentMenu("Kestrel Toolkit/Physics/BuoyancyPoints"), RequireComponent (typeof (Rigidbody))]
public class BuoyancyPoints : MonoBehaviour
{
	
	[Serializable]
	public class BuoyantPoint {
		public Vector3 pos;
		public float density;
		private float _volume;
		
		public float volume {
			get { return _volume; }
			// The setter eases toward the new value instead of storing it: with smoothing 0.6, a
			// stored 0 set to 1 becomes 0.6, then 0.84 on the next set.
			set { _volume = Mathf.Lerp(_volume, value, smoothing); }
		}
		public float dragInWater = 1;
		public float radius = 1;
		[NonSerialized]
		public float smoothing = 0.6f;
	}	
	
	public BuoyantPoint[] spheres;
	public bool useBuoyancyZones = false;
	private BuoyancyZone zone = null;

	// Water constants
	public const float waterDensity = 1;
	public const float waterLevel = 0;
	
	private Rigidbody _rigidbody;
	private Transform _transform;

	public float submergedAngularDrag = 1;
	public float smoothing = 0.6f;
	
	public static bool Get (Component component, out BuoyancyPoints buoyancy)
	{
		buoyancy = component.GetComponent<BuoyancyPoints>();
		return buoyancy != null;
	}

	public void AddToZone (BuoyancyZone zone)
	{
		this.zone = zone;
	}
		
	private void FixedUpdate ()
	{			
		//Only if we're in range
		if(useBuoyancyZones && zone == null)
		{
			// With zones enabled, no force is applied until AddToZone or OnTriggerEnter has
			// supplied a zone.
			return;
		}
		
		float height = 0;
		float a;

		Vector3 point;
		Vector3 buoyancy;
		
		float totalArea = 0;
		float wetArea = 0;
		
		foreach (BuoyantPoint buoyant in spheres)
		{
			point = _transform.TransformPoint (buoyant.pos);
			
			if(!useBuoyancyZones)
			{
				// Height is how far the sphere's lowest point lies below the water: a centre at y
				// = 0.5 with radius 1 gives 0.5.
				height = waterLevel - point.y + buoyant.radius;
			}
			else
			{
				height = zone.TestPoint(point, buoyant.radius);
			}
			
			// Accumulates the total sphere surface area, which is later used to
			// normalise the angular drag.
			totalArea += 4 * Mathf.PI * buoyant.radius * buoyant.radius;
			// No height characteristics.
			if (height <= 0)
			{
				// Because volume is smoothed, setting 0 only shrinks it by the smoothing factor,
				// so a sphere that just left the water keeps a fading lift with no drag, as a
				// stays 0.
				buoyant.volume = 0f;
				a = 0;
			}
			// Calculate volume of the object
			else if (height < 2 * buoyant.radius)
			{
				// Partly submerged: a is the cap's curved area 2πrh and volume the cap formula
				// πh²(3r−h)/3; r = 1, h = 1 give about 6.28 and 2.09, half the full sphere.
				a = 2 * Mathf.PI * buoyant.radius * height;
				buoyant.volume = Mathf.PI * height * height * (3 * buoyant.radius - height) / 3f;
			}
			else
			{
				a = 4 * Mathf.PI * buoyant.radius * buoyant.radius;
				buoyant.volume = 4 / 3f * Mathf.PI * buoyant.radius * buoyant.radius * buoyant.radius;
			}
			
			if(buoyant.volume > 0)
			{
				// Sums the wetted area.
				wetArea += a;
				// Apply forces on the object
				buoyancy = Physics.gravity * buoyant.volume * (buoyant.density - waterDensity);
				if(buoyant.dragInWater > 0 && a > 0)
				{
					// Apply drag to buoyancy
					buoyancy += -_rigidbody.velocity * 0.5f * waterDensity * a * buoyant.dragInWater;
				}
				
				_rigidbody.AddForceAtPosition(buoyancy, point);
			}
		}
		
		if(wetArea > 0)
		{
			//Apply angular drag according to volume
			wetArea /= totalArea;
			_rigidbody.angularVelocity -= _rigidbody.angularVelocity * wetArea * submergedAngularDrag * Time.fixedDeltaTime;
		}
	}
	   
	private void OnValidate ()
	{
		foreach (BuoyantPoint sphere in spheres)
		{
			sphere.smoothing = smoothing;
		}
	}
	
	private void OnDrawGizmosSelected ()
	{
		if (spheres == null || !enabled) 
		{
			return;
		}
		
		Gizmos.color = Color.white;
		foreach (BuoyantPoint sphere in spheres)
		{
			Gizmos.DrawWireSphere(transform.position + transform.TransformDirection(sphere.pos), sphere.radius);
		}
		Gizmos.DrawRay(GetComponent<Rigidbody>().worldCenterOfMass, Physics.gravity);
		Gizmos.color = Color.blue;
		Gizmos.DrawRay(transform.TransformPoint(CalculateBuoyantCenter()), Vector3.up);
	}

	/// <summary>
	/// Returns a radius-weighted average of the local point positions; radii 1 and 3 at x = 0 and x
	/// = 4 give x = 3.
	/// </summary>
	public Vector3 CalculateBuoyantCenter()
	{
		Vector3 center = Vector3.zero;
		
		float totalRadius = 0;
		int i = 0;
		for (i = 0; i < spheres.Length; i++)
		{
			totalRadius += spheres[i].radius;
		}

		for (i = 0; i < spheres.Length; i++)
		{
			center += (spheres[i].radius / totalRadius * spheres[i].pos);
		}

		return center;
	}
	
	private void OnTriggerEnter (Collider other)
	{
		//Possibly use to detect objects entering/exiting
		if (zone != null)
		{
			// Once a zone is held, later triggers are ignored; only AddToZone can replace it.
			return;
		}
		
		BuoyancyZone newZone;
		if (BuoyancyZone.Get(other, out newZone))
		{
			zone = newZone;
		}
	}
	
	private void Start ()
	{
		_rigidbody = GetComponent<Rigidbody>();
		_transform = transform;
		// Point smoothing is not serialized, so it is copied from the component here and whenever
		// the inspector changes a value.
		OnValidate();
	}
}
