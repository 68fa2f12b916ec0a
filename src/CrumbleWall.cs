using UnityEngine;

/// <summary>
/// Crumble Wall.
/// 
/// This implements the ICrumblable interface and defines a "crumbling"
/// behavior where a wall shakes and emits particles that increase in
/// intensity according to the crumble factor.
/// 
/// It comes in two main flavors:
/// - Particle Source: This is the particles that are emitted when
///   the wall finally does break.
/// - Inactive Particle Source: This is the particles that are emitted
///   before the wall breaks at an emission rate proportional to how
///   close it is to breaking. It starts at _inactiveParticleEmission
///   and ends at _activeParticleEmission.
///   
/// The graphic is the main render for the wall that will be "shaken"
/// as it gets closer to breaking the more it crumbles. The shake
/// interval is dictated by _shakeAmount.
/// 
/// The sound is playing emitting at the start of a crumble and at
/// a crumble factor of 1. (i.e. when the wall breaks.)
/// </summary>
public class CrumbleWall : 
	MonoBehaviour, // MonoBehaviour.
	ICrumblable    // Implements our crumble interface.
{
	/// <summary>
	/// The particle source to be emitted when wall breaks.
	/// </summary>
	[SerializeField]
	private ParticleSource _particleSource;
	
	/// <summary>
	/// The wall graphic to be shaken as the crumbling continues.
	/// </summary>
	[SerializeField]
	private MeshRenderer _graphic;
	
	/// <summary>
	/// The inactive particle source. This is emitting before the
	/// wall breaks.
	/// </summary>
	[SerializeField]
	private ParticleSource _inactiveParticleSource;

	/// <summary>
	/// The current crumble factor. Any time we change crumble factor,
	/// we need to update this reference accordingly.
	/// 
	/// Default is always 0.
	/// </summary>
	private float crumbleFactor = 0f;
	
	/// <summary>
	/// Inactive particle emission range.
	/// </summary>
	[SerializeField]
	private float
		_inactiveParticleEmission = 0.03f,
		_activeParticleEmission = 0.13f;
	
	/// <summary>
	/// How much the wall is shaken. A roughly equal distance between
	/// the graphic position and the shake "peak" is defined by this
	/// measure that scales according to the crumble factor.
	/// </summary>
	[SerializeField]
	private float _shakeAmount = 0.14f;
	
	/// <summary>
	/// The crumble start sound.
	/// </summary>
	[SoundPrototype]
	[SerializeField]
	private string _crumbleStart = string.Empty;
	
	/// <summary>
	/// The crumble end sound, or break sound.
	/// </summary>
	[SoundPrototype]
	[SerializeField]
	private string _crumbleEnd = string.Empty;

	/// <summary>
	/// Hooking point for when the wall is crumbled (broken.)
	/// </summary>
	/// <param name="collider">The crumbling collider.</param>
	/// <param name="velocity">The crumble velocity.</param>
	public void Crumble(Collider collider, Vector3 velocity)
	{
		if (_particleSource != null)
		{
			_particleSource.Emit();
			// The direction is set after Emit, so it may only apply to later emission.
			_particleSource.worldDirection = velocity;
		}

		if (_graphic != null)
		{
			_graphic.enabled = false;
		}
	}
	
	/// <summary>
	/// Hooking point for when the crumble starts (enough damage to
	/// begin crumbling).
	/// </summary>
	public void StartCrumble()
	{
		if (_inactiveParticleSource != null)
		{
			_inactiveParticleSource.emissionEnabled = true;
		}
		SoundFactory.Prefetch(_crumbleStart).SetPosition(transform.position, false).Play();
	}
	
	/// <summary>
	/// Hooking point for when the wall is damaged, but not enough
	/// to begin crumbling.
	/// </summary>
	public void Recover()
	{
		if (_inactiveParticleSource != null)
		{
			_inactiveParticleSource.emissionEnabled = false;
		}
	}
	
	/// <summary>
	/// Hooking point for when the wall is recovered.
	/// 
	/// This will be called multiple times with decreasing values,
	/// until the crumble factor is 0.
	/// </summary>
	/// <param name="normalizedCrumbleTime">Normalized crumble time.</param>
	public void RecoverChange(float normalizedCrumbleTime)
	{
		// Resetting the factor to zero stops the shake in Update. The next CrumbleFactorChange
		// then recentres the graphic.
		crumbleFactor = 0f;

		if (_inactiveParticleSource != null)
		{
			_inactiveParticleSource.emission.minValue = _inactiveParticleEmission;
		}
	}
	
	/// <summary>
	/// Hooking point for when damage is applied to the crumble,
	/// normalized in value from 0 to 1.
	/// </summary>
	/// <param name="normalizedCrumbleTime">Normalized crumble time.</param>
	public void CrumbleChange(float normalizedCrumbleTime)
	{
		if (_inactiveParticleSource != null)
		{
			// The factor used here is the one stored by the previous call, so the emission rate
			// trails one update behind the new value.
			_inactiveParticleSource.emission.minValue = bbMath.Lerp(
				_inactiveParticleEmission, _activeParticleEmission, crumbleFactor);
		}

		crumbleFactor = normalizedCrumbleTime;
	}
	
	/// <summary>
	/// Hooking point for when crumble factor changes (always between
	/// 0 and 1).
	/// </summary>
	/// <param name="normalizedCrumbleTime">Normalized crumble time.</param>
	public void CrumbleFactorChange(float normalizedCrumbleTime)
	{
		// These checks use the stored crumbleFactor, not the argument passed in.
		if (crumbleFactor == 0f && _graphic != null)
		{
			_graphic.transform.localPosition = Vector3.zero;
		}
		
		// This is an exact float comparison: the break sound plays only when the stored factor is
		// exactly 1.
		if (crumbleFactor == 1f)
		{
			if (_inactiveParticleSource != null)
			{
				_inactiveParticleSource.emissionEnabled = false;
			}
			SoundFactory.Prefetch(_crumbleEnd).SetPosition(transform.position, false).Play();
		}
	}
	
	/// <summary>
	/// Update this instance.
	/// 
	/// We shake the graphic as long as we're crumbling.
	/// </summary>
	void Update()
	{
		// The graphic shakes only while the factor is strictly between 0 and 1. At 0 or 1 it is
		// left where it last moved.
		if (crumbleFactor > 0f && crumbleFactor < 1f && _graphic != null)
		{
			// "peak", (random direction) * factor * amount
			// This will randomly shift the graphic about
			// it's particular offset, in Local Space.
			_graphic.transform.localPosition = UnityEngine.Random.insideUnitSphere * crumbleFactor * _shakeAmount;
		}
	}
}
