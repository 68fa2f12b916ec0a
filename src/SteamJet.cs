using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The jet of steam a SteamVent shows while it jets. Its particle sources emit only while it is
/// enabled, and their particles live just long enough to travel Length.
/// </summary>
public class SteamJet : MonoBehaviour
{
	[SerializeField]
	private List<ParticleSource> _sources = new List<ParticleSource>();

	[SerializeField]
	private float _length = 3f;

	public float Length
	{
		get
		{
			return _length;
		}
		set
		{
			_length = value;
			Validate();
		}
	}

	private void Awake()
	{
		if (_sources == null || _sources.Count == 0)
		{
			_sources = new List<ParticleSource>(GetComponentsInChildren<ParticleSource>(true));
		}
		Validate();
	}

	private void OnEnable()
	{
		SetEmission(true);
	}

	private void OnDisable()
	{
		SetEmission(false);
	}

	private void SetEmission(bool emit)
	{
		if (_sources == null)
		{
			return;
		}
		foreach (ParticleSource source in _sources)
		{
			if (source != null)
			{
				source.emissionEnabled = emit;
			}
		}
	}

	/// <summary>
	/// Lifetime is length over the fastest start speed, e.g. 3 units at speed 6 gives 0.5 s.
	/// </summary>
	private void Validate()
	{
		if (_sources == null)
		{
			return;
		}
		foreach (ParticleSource source in _sources)
		{
			if (source != null && source.startSpeed.MaxValue > 0f)
			{
				source.startLifetime = _length / source.startSpeed.MaxValue;
			}
		}
	}
}
