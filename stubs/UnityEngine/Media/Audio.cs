// Stand-in for the engine's audio components: clips with a length, sources whose time runs while playing.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		AudioClip() { }

		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			// Samples, channels and frequency are not checked here, and a frequency of 0 or below
			// gives length 0. Unity throws ArgumentException when any of them is not positive.
			return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public class AudioReverbFilter : Behaviour
	{
		public float decayTime { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		static readonly List<AudioSource> playing = new List<AudioSource>();

		public AudioClip clip { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;
		public float spatialBlend { get; set; }
		public float spread { get; set; }
		public float time { get; set; }
		public bool isPlaying { get { return playing.Contains(this); } }

		static AudioSource()
		{
			Engine.PreUpdate += Advance;
			Engine.Resetting += playing.Clear;
		}

		// Runs on the audio clock (unscaled time) scaled by pitch; at the clip's end it wraps when looping, else stops.
		static void Advance()
		{
			float dt = Time.unscaledDeltaTime;
			foreach (AudioSource s in playing.ToArray())
			{
				if (s == null || s.clip == null || !s.isActiveAndEnabled)
				{
					if (!ReferenceEquals(s, null))
						s.Stop();
					continue;
				}
				float length = s.clip.length;
				float t = s.time + dt * s.pitch;
				if (t >= length || t < 0f)
				{
					if (s.loop && length > 0f)
						t = Mathf.Repeat(t, length);
					else
					{
						s.Stop();
						continue;
					}
				}
				s.time = t;
			}
		}

		public void Play()
		{
			if (clip == null || !isActiveAndEnabled)
				return;
			if (isPlaying)
				time = 0f;
			else
				playing.Add(this);
		}

		public void Pause() { playing.Remove(this); }

		public void Stop()
		{
			playing.Remove(this);
			time = 0f;
		}

		void OnEnable()
		{
			if (playOnAwake)
				Play();
		}

		void OnDisable() { Stop(); }
	}
}
