/*
 * Simulates heat and burning for one object. Temperature rises from laser contact or nearby fires,
 * the object catches fire at minBurnTemperature, and it goes out at maxExtinguishTemperature or on
 * touching water. The temperature setter is the single point that triggers OnFire and OnExtinguish
 * and drives smoke emission, so every change goes through it. While the object burns, FixedUpdate
 * heats every other Flamable within flamableRadius; once burnTime elapses, Update emits ash, plays
 * a sound, releases the dependants' rigidbodies and deactivates the object. When not burning, the
 * temperature cools linearly toward zero.
 */
using UnityEngine;
using ProfileController = ProfileController<Profiles, Profile>;

public class Flamable : MonoBehaviour {

	public bool startOnFire;
	public float minBurnTemperature = 100.0f;
	public float maxExtinguishTemperature = 30.0f;
	public float burnTime;
	public GameObject[] dependants;
	public string achievementName;
	public Renderer graphic;
	
	public float fadeTemperaturePerSecond = 10;
	
	public float fireHeat = 80;
	public float flamableRadius = 2;
	
	public Vector3 flamableOrigin = Vector3.zero;

	float _temperature;

	[SerializeField]
	float _smokeDensity = 1f;

	[SerializeField]
	ParticleSource _fireParticleSource;

	[SerializeField]
	ParticleSource _extinguishParticleSource;
	
	[SerializeField]
	ParticleSource _ashParticleSource;

	[SerializeField]
	ParticleSource _smokeParticleSource;

	bool _isOnFire;

	public static bool Get(Component component, out Flamable flamable)
	{
		flamable = component.GetComponent<Flamable>();
		return flamable != null;
	}

	/// <summary>
	/// Temperature as a fraction of the ignition point, which scales smoke emission; for example,
	/// 50 with minBurnTemperature 100 gives 0.5.
	/// </summary>
	public float NormalizedTemperature {
		get {
			return temperature / minBurnTemperature;
		}
	}

	public float temperature {
		get {
			return _temperature;
		}

		set {
			_temperature = value;

			if (!_isOnFire && temperature >= minBurnTemperature) {
				OnFire();
			}

			if (_isOnFire && temperature <= maxExtinguishTemperature) {
				OnExtinguish(true);
			}

			if (_smokeParticleSource != null) {
				_smokeParticleSource.emission = NormalizedTemperature * _smokeDensity;
			}
		}
	}

	float timeToBurn;
	
	Color color;
	
	/// <summary>
	/// Caches the shared material colour as the starting point for the burn fade and writes it into
	/// a property block, so per-object tinting leaves the shared material unchanged.
	/// </summary>
	void OnEnable(){
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		
		if (graphic != null){
			color = graphic.sharedMaterial.color;
			
			graphic.GetPropertyBlock(block);
			block.AddColor("_Color", color);
			graphic.SetPropertyBlock(block);
		}
		
		if (startOnFire){
			// Assigning through the property makes startOnFire objects ignite at once.
			temperature = minBurnTemperature;
		}
		else{
			temperature = 0f;
		}
	}
	
	void OnBeamContact(Laser laser){
		// Scaled by fixedDeltaTime, so heat builds up per physics step; for example, beamHeat 50
		// with a 0.02 s step adds 1 per call.
		temperature += laser.beamHeat * Time.fixedDeltaTime;
	}
	
	void OnNearFlame(Flamable flamable){
		temperature += flamable.fireHeat * Time.fixedDeltaTime;
	}

	void OnFire() {
		if (_isOnFire)
			return;
		
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		Color target = new Color(0.1f,0.1f,0.1f,1.0f);
		Color start = color;
		// Fades the tint from the current colour to dark grey over 0.2 s under the "burn" tag,
		// which OnExtinguish stops.
		BBJuice.Juice(graphic, delegate (float t){
			graphic.GetPropertyBlock(block);
			color = bbMath.Lerp(start, target, t);
			block.AddColor("_Color", color);
			graphic.SetPropertyBlock(block);
		},
		0.2f, BBJuice.Options.Single("burn"));

		// Absolute time at which Update burns the object away.
		timeToBurn = Time.time + burnTime;
		
		if (_fireParticleSource){
			_fireParticleSource.emissionEnabled = true;
		}
		// Counts each ignition in a profile metric and tests the running total against the
		// achievement threshold.
		if (achievementName == "logs"){
			float fireLogs = ProfileController.CurrentProfile.metrics.Add("fireLog", 1f);
			ProfileController.CurrentProfile.TestAchievement("[fireflyburnlogs250]",fireLogs,250f);
		}
		else if(achievementName == "cacti"){
			float fireCacti = ProfileController.CurrentProfile.metrics.Add("fireCacti", 1f);
			ProfileController.CurrentProfile.TestAchievement("[fireflyburncacti100]",fireCacti,100f);
		}
		_isOnFire = true;
	}
	
	void OnExtinguish(bool byWater){
		if (_fireParticleSource){
			_fireParticleSource.emissionEnabled = false;
		}
		_isOnFire = false;

		if (_extinguishParticleSource != null) {
			_extinguishParticleSource.Emit();
		}
		
		BBJuice.StopAll(graphic, "burn");
	}

	void OnTriggerEnter(Collider other){
		Water water;
		if (Water.Get(other, out water)){
			// Water sets the temperature to 10 and also calls OnExtinguish directly, whatever
			// maxExtinguishTemperature is.
			temperature = 10f;
			OnExtinguish(true);
		}
	}

	void ApplyHeat(Collider collider){
		Flamable flamable;
		if (Get(collider, out flamable)){
			flamable.OnNearFlame(this);
		}
	}

	void FixedUpdate() {
		if (_isOnFire){
			Collider[] colliders = Physics.OverlapSphere(transform.TransformPoint(flamableOrigin), flamableRadius);
			for (int i = 0; i < colliders.Length; i++) {
				if (colliders[i] == GetComponent<Collider>()) {
					// Ignore self.
					continue;
				}

				ApplyHeat(colliders[i]);
			}
		}
	}
	
	void OnDrawGizmosSelected(){
		Gizmos.color = Color.red;

		Gizmos.DrawWireSphere(transform.TransformPoint(flamableOrigin), flamableRadius);
	}

	// Update is called once per frame
	void Update () {
		// Burn-out happens only while the object is still on fire, so putting it out before
		// timeToBurn keeps it in the scene.
		if (_isOnFire && timeToBurn < Time.time){
			if(_ashParticleSource != null){
				_ashParticleSource.Emit();
			}

			SoundFactory.Prefetch("foliageBurn").SetPosition(transform.position).Play();
			
			if(dependants.Length > 0){
				for (int i = 0; i < dependants.Length; i++) {
					dependants[i].GetComponent<Rigidbody>().isKinematic = false;
					dependants[i].GetComponent<Rigidbody>().WakeUp();
				}
			}
			gameObject.SetActive(false);
		}

		if(!_isOnFire){
			// Cooling goes through the setter and is clamped at zero; for example, 10 per second
			// takes 50 down to 0 in 5 s.
			temperature = Mathf.Max(0, _temperature - fadeTemperaturePerSecond * Time.deltaTime);
		}
	}	
}
