// Stand-in for the engine's ParticleSystem (5.0 API): particles are kept, moved and aged every frame and dropped when their lifetime runs out; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace { Local, World }

	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float size { get; set; }
			// Time left to live, in seconds.
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
			public Color32 color { get; set; }
			public float rotation { get; set; }
			public Vector3 axisOfRotation { get; set; }
			public float angularVelocity { get; set; }
			public uint randomSeed { get; set; }
		}

		List<Particle> m_Particles = new List<Particle>();
		bool m_Playing, m_Paused;
		float m_Accumulator;

		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public bool enableEmission { get; set; } = true;
		// Particles emitted per second while playing.
		public float emissionRate { get; set; } = 10f;
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public int maxParticles { get; set; } = 1000;
		public ParticleSystemSimulationSpace simulationSpace { get; set; }
		public uint randomSeed { get; set; }
		// Seconds into the current cycle.
		public float time { get; set; }

		public int particleCount { get { return m_Particles.Count; } }
		public bool isPlaying { get { return m_Playing && !m_Paused; } }

		static ParticleSystem()
		{
			Engine.PreUpdate += () =>
			{
				foreach (ParticleSystem ps in FindObjectsOfType<ParticleSystem>()) ps.Step(Time.deltaTime);
			};
		}

		void OnEnable()
		{
			if (playOnAwake) Play(false);
		}

		void OnDisable()
		{
			m_Playing = m_Paused = false;
			m_Particles.Clear();
		}

		// This system, and with children every system below it too.
		List<ParticleSystem> Systems(bool withChildren)
		{
			var list = new List<ParticleSystem> { this };
			if (withChildren)
			{
				foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
				{
					if (ps != this) list.Add(ps);
				}
			}
			return list;
		}

		// A stopped system starts its cycle again from 0; a paused one carries on.
		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (!ps.m_Playing && !ps.m_Paused)
				{
					ps.time = 0f;
					ps.m_Accumulator = 0f;
				}
				ps.m_Playing = true;
				ps.m_Paused = false;
			}
		}

		// Emission ends; the particles already out live on.
		public void Stop(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Playing = ps.m_Paused = false;
		}

		public void Clear(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Particles.Clear();
		}

		// Alive while emitting or while any particle is left.
		public bool IsAlive(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (ps.isPlaying || ps.m_Particles.Count > 0) return true;
			}
			return false;
		}

		// Runs t seconds at once (from the start of the cycle when restarting), then leaves the system paused.
		public void Simulate(float t, bool withChildren = true, bool restart = true)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (restart)
				{
					ps.m_Particles.Clear();
					ps.time = 0f;
					ps.m_Accumulator = 0f;
					ps.m_Playing = true;
				}
				ps.m_Paused = false;
				ps.Step(t);
				ps.m_Paused = ps.m_Playing;
			}
		}

		// Sends count particles from the system's origin along its forward axis, with the start values.
		public void Emit(int count)
		{
			bool local = simulationSpace == ParticleSystemSimulationSpace.Local;
			Vector3 origin = local ? Vector3.zero : transform.position;
			Vector3 forward = local ? Vector3.forward : transform.forward;
			for (int i = 0; i < count; i++) Emit(origin, forward * startSpeed, startSize, startLifetime, startColor);
		}

		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
		{
			Emit(new Particle { position = position, velocity = velocity, size = size, lifetime = lifetime, startLifetime = lifetime, color = color });
		}

		public void Emit(Particle particle)
		{
			if (m_Particles.Count < maxParticles) m_Particles.Add(particle);
		}

		public int GetParticles(Particle[] particles)
		{
			int n = Mathf.Min(particles.Length, m_Particles.Count);
			m_Particles.CopyTo(0, particles, 0, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_Particles.Clear();
			for (int i = 0; i < size && i < particles.Length && i < maxParticles; i++) m_Particles.Add(particles[i]);
		}

		// One step of dt seconds: particles move, spin and age, the dead ones go, and a playing system emits.
		void Step(float dt)
		{
			if (m_Paused || dt <= 0f) return;
			for (int i = m_Particles.Count - 1; i >= 0; i--)
			{
				Particle p = m_Particles[i];
				p.lifetime -= dt;
				if (p.lifetime <= 0f)
				{
					m_Particles.RemoveAt(i);
					continue;
				}
				p.position += p.velocity * dt;
				p.rotation += p.angularVelocity * dt;
				m_Particles[i] = p;
			}
			if (!m_Playing) return;
			float span = dt;
			if (!loop && time + dt >= duration)
			{
				// A one-shot system emits up to the end of its duration and then stops.
				span = Mathf.Max(0f, duration - time);
				time = duration;
				m_Playing = false;
			}
			else
			{
				time += dt;
				if (duration > 0f) time %= duration;
			}
			if (!enableEmission) return;
			m_Accumulator += emissionRate * span;
			int count = Mathf.FloorToInt(m_Accumulator);
			m_Accumulator -= count;
			Emit(count);
		}
	}
}
