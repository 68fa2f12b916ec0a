/*
 * Emits particles from a DetailCloud's samples by script, optionally turning built-in emission
 * off; each frame adds emission rate times frame time to an accumulator and spends it one particle
 * per whole unit.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class DetailParticles : MonoBehaviour {

	public DetailCloud cloud;

	public bool overrideEmission = true;

	float accumulator;

	ParticleSystem _particleSystem;
	public ParticleSystem particleSystem{get{if(_particleSystem == null){
				_particleSystem = GetComponent<ParticleSystem>();
			}
		return _particleSystem;
		}}

	void OnEnable()
	{
		cloud = GetComponent<DetailCloud>();
		if(particleSystem == null){enabled = false; return;}
		if(overrideEmission)particleSystem.enableEmission = false;
	}

	void Update () {
		// One sample per frame, so all particles emitted in a frame share its position and
		// direction.
		var data = cloud.instanceData[UnityEngine.Random.Range(0,cloud.instanceData.Count)];

		accumulator += UnityEngine.Time.deltaTime * particleSystem.emissionRate;

		while(accumulator > 1){
			particleSystem.Emit(
				cloud.transform.TransformPoint(data.position),
				cloud.transform.TransformDirection(data.direction.normalized*particleSystem.startSpeed),
				particleSystem.startSize,particleSystem.startLifetime,particleSystem.startColor
				);

			accumulator--;
		}
	}
}
