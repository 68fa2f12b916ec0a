using System.Collections;
using UnityEngine;

/// <summary>
/// Crumble Cloud.
/// 
/// A crumbling part of terrain which just dissappear's altogether when crumbled.
/// This would be weird for a wall, because it would disappear as soon as you hit it.
/// But a cloud makes more sense.
/// </summary>
public class CrumbleCloud : MonoBehaviour, ICrumblable
{
	[SerializeField]
	private Bounds _bounds;
	
	[SerializeField]
	private ParticleSource _particleSource;
	
	public void CrumbleChange(float normalizedCrumbleTime)
	{
	}
	
	public void RecoverChange(float normalizedCrumbleTime)
	{
	}
	
	public void CrumbleFactorChange(float normalizedCrumbleTime)
	{
	}
	
	public void Crumble(Collider collider, Vector3 velocity)
	{
		if (_particleSource != null)
		{
			_particleSource.emissionEnabled = false;
			
			// Particles from the system are processed in a single batch. Only those inside
			// _bounds, measured in this object's local space, are changed.
			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[_particleSource.system.particleCount];
			_particleSource.system.GetParticles(particles);
			
			var psWorld = _particleSource.system.transform.localToWorldMatrix;
			var worldToLocal = transform.worldToLocalMatrix;
			
			for (int i = 0; i < particles.Length; ++i)
			{
				// The particle position is treated as local to the system's transform, converted
				// to world space, then into this object's space.
				if (_bounds.Contains(worldToLocal.MultiplyPoint(psWorld.MultiplyPoint(particles[i].position))))
				{
					// Particles in the bounds die within half a second and fall downward with some
					// random scatter. Their startLifetime is kept above their lifetime.
					particles[i].lifetime = 0.5f;
					particles[i].startLifetime = particles[i].lifetime + 0.25f;
					particles[i].velocity = (Vector3.down * 0.5f + UnityEngine.Random.insideUnitSphere) * 2f;
				}
			}

			_particleSource.system.SetParticles(particles, particles.Length);
		}
	}
	
	public void StartCrumble()
	{
		
	}
	
	public void Recover()
	{
		StartCoroutine(RecoverParticles());
	}
	
	/// <summary>
	/// Recovery only turns emission back on. The particles removed by crumbling are not restored.
	/// </summary>
	private System.Collections.IEnumerator RecoverParticles()
	{
		if (_particleSource != null)
		{
			_particleSource.emissionEnabled = true;
			yield return null;
		}
	}
	
	void OnDrawGizmosSelected()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.black;
		Gizmos.DrawWireCube(_bounds.center, _bounds.size);

		Gizmos.color = Color.red * 0.5f;
		Gizmos.DrawCube(_bounds.center, _bounds.size);
	}
}
