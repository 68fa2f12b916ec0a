/*
 * Pushes non-kinematic rigidbodies inside its trigger along a wind direction. The direction comes
 * from the wind angle in the local XY plane, or from the local right axis. The push weakens as a
 * body's speed along the wind nears the wind speed. Occluders entering the trigger lower the
 * transmission factor invOcclusion, which also scales the particle emitters and the shared wind
 * loop sound. A dependsOn area multiplies its factor into this one. All areas share one static
 * sound source, and each enabled area registers its transform as a point of it.
 */
using UnityEngine;
using System.Collections.Generic;

public class WindArea : MonoBehaviour {

	[SerializeField]
	private float _windAngle;
	
	public WindArea dependsOn {
		get {
			return _dependsOn;
		}
		set {
			_dependsOn = value;
		}
	}
	
	/// <summary>
	/// With a dependency the product is returned, so 0.5 times 0.8 gives 0.4, and this area's own
	/// enabled and active state is not checked. Without one, a disabled or inactive area gives 0.
	/// </summary>
	public float invOcclusion {
		get {
			if(_dependsOn != null)
				return Mathf.Clamp01(_invOcclusion * _dependsOn.invOcclusion);
			
			if(!enabled || !gameObject.activeInHierarchy)
				return 0;
	
			return Mathf.Clamp01(_invOcclusion);
		}
	}
	
	[SerializeField]
	private WindArea _dependsOn;
	
	private Vector3 vector {
		get {
			// The direction is cached on first use, so later rotation does not change it. An angle
			// of 90 gives local (0,1,0), the object's up axis in world space.
			if(_vector == null) {
				if(useWindAngle)
					_vector = transform.TransformDirection(new Vector3(Mathf.Cos (Mathf.Deg2Rad * _windAngle), Mathf.Sin (Mathf.Deg2Rad * _windAngle), 0f));
				else
					_vector = transform.right;
			}
			return _vector.Value;
		}
	}
	
	private static MultiPointSoundSource _soundSource;
	
	private Vector3? _vector;
	
	[InspectorNote("Visuals", "Here be dragons")]
	[SerializeField]
	private Transform angledObject;
	[SerializeField]
	private WindAreaSource[] windSources;
	
	/// <summary>
	/// Maps wind speed onto an emitter's start speed and lifetime, and wind force onto its emission
	/// rate and colour, each by where the value lies in its MIN to MAX range.
	/// </summary>
	[System.Serializable]
	public class WindAreaSource {
		public ParticleSource source;
		
		public float minSpeed = 1f;
		public float maxSpeed = 10f;
		
		public float minLife = 1f;
		public float maxLife = 0.25f;
		
		public float minDensity = 1f;
		public float maxDensity = 10f;
		
		public Color minColor = Color.white;
		public Color maxColor = Color.white;
		
		public void SetParameters(float speed, float density, float occlusion) {
			source.emissionEnabled = occlusion > 0;
			// Speed 10.5 is halfway from 1 to 20, which gives start speed 5.5 with the default 1
			// to 10. With the default lifetimes, lifetime falls from 1 toward 0.25 as speed rises.
			source.startSpeed = bbMath.Lerp(minSpeed, maxSpeed, Mathf.InverseLerp(MIN_SPEED, MAX_SPEED, speed));
			source.startLifetime = bbMath.Lerp (minLife, maxLife, Mathf.InverseLerp(MIN_SPEED, MAX_SPEED, speed));
			source.emission = bbMath.Lerp(minDensity, maxDensity, Mathf.InverseLerp(MIN_DENSITY, MAX_DENSITY, density));
			source.startColor = bbMath.Lerp (minColor, maxColor, Mathf.InverseLerp (MIN_DENSITY, MAX_DENSITY, density));
		}
	}
	
	void OnEnable() {
		// The first enabled area creates the shared looping sound object, and each area adds its
		// own transform once as a sound point.
		if(_soundSource == null) {
			var soundSourceObject = new GameObject("WindSoundSource");
			_soundSource = soundSourceObject.AddComponent<MultiPointSoundSource>();
			_soundSource.loop = true;
			_soundSource.SoundPrototype = "windLoop";
		}
		if(!_soundSource.points.Contains(transform)) {
			_soundSource.points.Add (transform);
		}
	}
	
	void OnDisable() {
		if(_soundSource != null) {
			_soundSource.points.RemoveAll(p => p == transform);
		}
	}
	
	[SerializeField]
	private bool useWindAngle = true;
	[Range(MIN_SPEED, MAX_SPEED)]
	[SerializeField]
	private float windSpeed = 10f;
	[SerializeField]
	[Range (MIN_DENSITY, MAX_DENSITY)]
	private float windForce = 5f;
	
	public const float MIN_SPEED = 1f;
	public const float MAX_SPEED = 20f;
	public const float MIN_DENSITY = 1f;
	public const float MAX_DENSITY = 200f;
	
	private float _invOcclusion = 1f;
	
	private List<WindOccluder> _occluders = new List<WindOccluder>();
	
	/// <summary>
	/// Starts at full transmission and subtracts each occluder's occlusion, clamped to 0..1.
	/// Occluders of 0.3 and 0.5 leave 0.2.
	/// </summary>
	void RecalculateOcclusion() {
		_invOcclusion = 1f;
		for(int i = 0; i < _occluders.Count; i++) {
			_invOcclusion -= _occluders[i].occlusion;
		}
		_invOcclusion = Mathf.Clamp01(_invOcclusion);
	}
	
	void OnTriggerEnter(Collider other) {
		WindOccluder occluder = null;
		// An occluder is counted once even when several colliders on its object enter.
		if(WindOccluder.Get (other, out occluder) && !_occluders.Contains (occluder)) {
			_occluders.Add(occluder);
		}
		
		RecalculateOcclusion();
	}
	
	void OnTriggerExit(Collider other) {
		WindOccluder occluder = null;
		if(WindOccluder.Get(other, out occluder)) {
			_occluders.RemoveAll(o => o == occluder);
		}
		
		RecalculateOcclusion();
	}
	
	void OnTriggerStay(Collider other) {
		if(enabled == true) {
			Rigidbody body = other.attachedRigidbody;
			
			Debug.DrawRay(transform.position, vector);
			if(body != null && !body.isKinematic) {
				Vector3 velocity = body.velocity;
				float speed = velocity.magnitude;
				
				// With wind speed 10, a body at speed 4 moving with the wind (dot 1) gets 60
				// percent of the force. A body at rest or moving across or against the wind (dot 0
				// or less) gets full force.
				float slow = Mathf.Clamp01(1f - speed / windSpeed);
                Vector3 force = vector * windForce;
				
				float dot = Vector3.Dot (velocity.normalized, force.normalized);
				
				force *= invOcclusion;
				
				body.AddForce (Vector3.Lerp(force, force * slow, Mathf.Clamp01(dot)));
			}
		}
	}
	
	void Update() {
		if(useWindAngle) {
			angledObject.localEulerAngles = new Vector3(0, 0, _windAngle);
			
		}
		// Emitters get speed and force scaled by transmission, and emission is switched off when
		// transmission is 0.
		for(int i = 0; i < windSources.Length; i++)
			windSources[i].SetParameters(windSpeed * invOcclusion, windForce * invOcclusion, invOcclusion);
		
		// Only the area that is the sound's current point adjusts it, easing pitch toward 0.9 plus
		// 0.03 per unit of effective speed and volume toward 0.2 plus 0.04 per unit, at a third
		// per second. At speed 10 and full transmission that is pitch 1.2 and volume 0.6.
		if(_soundSource.CurrentPoint == transform && _soundSource.Handle != null && _soundSource.Handle.Valid()) {
			_soundSource.Handle.instance.Pitch = Mathf.MoveTowards(_soundSource.Handle.instance.Pitch, 0.9f + windSpeed * invOcclusion * 0.03f, Time.deltaTime / 3);
			_soundSource.Handle.instance.Volume = Mathf.MoveTowards(_soundSource.Handle.instance.Volume, 0.2f + windSpeed * invOcclusion * 0.04f, Time.deltaTime / 3);
		}
	}


	/// <summary>
	/// Makes this area's collider ignore each active, enabled collider under the given object. It
	/// does nothing while the area's own collider is inactive or disabled.
	/// </summary>
	public void IgnoreColliders(GameObject gameObject)
	{
		if (!GetComponent<Collider>().gameObject.activeInHierarchy || !GetComponent<Collider>().enabled)
			return;

		var colliders = gameObject.GetComponentsInChildren<Collider>(false);

		for (int i = 0; i < colliders.Length; ++i)
		{
			if (!colliders[i].gameObject.activeInHierarchy || !colliders[i].enabled)
				continue;

			Physics.IgnoreCollision(GetComponent<Collider>(), colliders[i], true);
		}
	}
}
