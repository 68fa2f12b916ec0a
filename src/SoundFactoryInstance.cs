using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class SoundFactoryInstance : MonoBehaviour, ISpawnable
{	
	// Returns this AudioSource, or finds the AudioSource component if it is not set
	private AudioSource _source;
	public AudioSource source
	{
		get
		{
			if(_source == null)
				_source = GetComponent<AudioSource>();
			return _source;
		}
	}
	
	public bool managed;
	
	// This is the custom SoundFactory specialization, defined in the editor (this is mostly internal)
	private SoundFactoryChannel channel;
	public SoundFactoryChannel Channel {
		get
		{
			return channel;
		}
		set
		{
			if(channel != null)
				channel.Remove(this);
			channel = value;
			if(channel != null)
				channel.Add(this);
		}
	}

	// Returns the custom audio mixer group, if it exists
	public AudioMixerGroup audioMixerGroup
	{
		get
		{
			return source.outputAudioMixerGroup;
		}
		set
		{
			source.outputAudioMixerGroup = value;
		}
	}
	
	// Start playing immediately
	public bool playOnStart;
	
	// Controls
	private SoundFactoryControl pitchControl;
	public SoundFactoryControl PitchControl {
		get
		{
			return pitchControl;
		}
		set
		{
			pitchControl = value;
			UpdatePitchMod();
		}
	}
	
	[SerializeField]
	private SoundFactoryControl volumeControl;
	public SoundFactoryControl VolumeControl {
		get
		{
			return volumeControl;
		}
		set
		{
			volumeControl = value;
			UpdateVolumeMod();
		}
	}
	
	[SerializeField]
	private SoundFactoryControl spreadControl;
	public SoundFactoryControl SpreadControl {
		get
		{
			return spreadControl;
		}
		set
		{
			spreadControl = value;
			UpdateSpreadMod();
		}
	}
	
	[SerializeField]
	private SoundFactoryControl panControl;
	public SoundFactoryControl PanControl {
		get
		{
			return panControl;
		}
		set
		{
			panControl = value;
			UpdatePanMod();
		}
	}
	
	// How many times to play (1-X) or (0) to play indefinitely
	public int loops;
	
	// Delegate for when the sound is finished playing
	public delegate void SoundAction(SoundFactoryInstance instance);
	public SoundAction onSoundComplete;
	
	public delegate void SoundLoopAction(SoundFactoryInstance instance, int count);
	public SoundLoopAction onSoundLoopComplete;

	// An internal random value
	public float randomValue;

	// Whether to apply the pitch changes to the timescale of the game
	public bool useTimeScale = true;
	/// <summary>
	/// -1 marks that no time scale has been seen yet.
	/// </summary>
	private static float timeScale = -1;

	private static List<SoundFactoryInstance> activeSounds;
	public static List<SoundFactoryInstance> ActiveSounds {
		get
		{
			return activeSounds;
		}
	}
	
	public static void UpdateTimeScale()
	{
		// Pitch is only recomputed when Time.timeScale has changed since the last call.
		if(timeScale == Time.timeScale || activeSounds == null)
			return;
		
		if(timeScale < 0)
			timeScale = Time.timeScale;
		
		foreach(var sound in activeSounds)
		{
			if(sound.useTimeScale)
				sound.UpdatePitch();
		}
		
		timeScale = Time.timeScale;
	}
	
	public static void UpdateVolumes()
	{
		if(activeSounds != null)
			foreach(var sound in activeSounds)
			{
				sound.UpdateVolume();
			}
	}

	// Returns the instance of the SoundFactoryInstance, or adds the component if it is not found
	public static SoundFactoryInstance GetInstance(GameObject go)
	{
		SoundFactoryInstance instance = go.GetComponent<SoundFactoryInstance>();
		if(instance == null)
			instance = go.AddComponent<SoundFactoryInstance>();
		return instance;
	}
	
	private float delay;

	/// <summary>
	/// NegativeInfinity marks "not set yet"; Initialize replaces it with 1.
	/// </summary>
	private float _volume = float.NegativeInfinity;
	private float volume
	{
		get
		{
			return _volume;
		}
		set
		{
			if(float.IsNaN(value))
				Debug.Log("NAN");
			_volume = value;
		}
	}
	// Use to change the volume of the audio. This will override the controllers for this property
	public float Volume
	{
		get
		{
			return volume;
		}
		set
		{
			if(float.IsNaN(value))
				Debug.Log("NAN");
			volume = value;
			// Update the source
			UpdateVolume();
		}
	}
	
	private float pitch = float.NegativeInfinity;
	// Use to change the pitch of the audio. This will override the controllers for this property
	public float Pitch
	{
		get
		{
			return pitch;
		}
		set
		{
			pitch = value;
			// Update the source
			UpdatePitch();
		}
	}

	private float volumeMod = 1.0f;
	// Use to change the volume modifier. This will override the controllers for this property
	public float VolumeMod
	{
		get
		{
			return volumeMod;
		}
		set
		{
			if(volumeMod != value)
			{
				volumeMod = value;
				
				// Update the source
				UpdateVolume();
			}
		}
	}

	private float pitchMod = 1.0f;
	// Use to change the pitch modifier. This will override the controllers for this property
	public float PitchMod
	{
		get
		{
			return pitchMod;
		}
		set
		{
			if(pitchMod != value)
			{
				pitchMod = value;
				
				// Update the source
				UpdatePitch();
			}
		}
	}

	private float panMod = 1.0f;
	// Use to change the pan modifier. This will override the controllers for this property
	public float PanMod
	{
		get
		{
			return panMod;
		}
		set
		{
			if(panMod != value)
			{
				panMod = value;
				
				// Update the source
				UpdatePan();
			}
		}
	}

	private float spreadMod = 1.0f;
	// Use to change the spread modifier. This will override the controllers for this property
	public float SpreadMod
	{
		get
		{
			return spreadMod;
		}
		set
		{
			if(spreadMod != value)
			{
				spreadMod = value;
				
				// Update the source
				UpdateSpread();
			}
		}
	}
	
	// Are we playing the sound
	public bool isPlaying
	{
		get
		{
			if(this.source != null)
				return this.source.isPlaying;
			
			return false;
		}
	}
	
	public bool isPaused
	{
		get
		{
			// Not playing with a nonzero time is paused; a stopped source is back at time 0.
			if(this.source != null)
				return !this.source.isPlaying && this.source.time > 0;
			
			return false;
		}
	}
	
	public bool isStopped
	{
		get
		{
			if(this.source != null)
				return !this.source.isPlaying && this.source.time == 0;
			
			return false;
		}
	}
	
	public SoundFactoryInstanceState state
	{
		get
		{
			if(isPlaying)
				return SoundFactoryInstanceState.Playing;
			if(isPaused)
				return SoundFactoryInstanceState.Paused;
			if(isStopped)
				return SoundFactoryInstanceState.Stopped;				
			return SoundFactoryInstanceState.Unknown;
		}
	}
	
	// Returns the length of the clip
	public float length
	{
		get
		{
			if(this.source != null && this.source.clip != null)
				return this.source.clip.length;
			return 0;
		}
	}
	
	public float time
	{
		get
		{
			if(this.source != null)
				return this.source.time;
			return 0;
		}
		set
		{
			if(this.source == null)
				return;
			// Looping sources wrap the time around the clip length, one-shot sources clamp it into
			// the clip; with length 2, a value of 5 becomes 1 when looping and 2 otherwise.
			if(this.source.loop)
				this.source.time = Mathf.Repeat(value, length);
			else
				this.source.time = Mathf.Clamp(value, 0, length);
		}
	}
	
	public float normalizedTime
	{
		get
		{
			// With no clip the length is 0 and this divides by zero.
			if(this.source != null)
				return this.source.time / length;
			return 0;
		}
		set
		{
			time = value * length;
		}
	}
	
	public void Initialize()
	{
		randomValue = UnityEngine.Random.value;
		
		// Values set before Initialize through Pitch or Volume are kept.
		if(pitch == float.NegativeInfinity)
			pitch = 1;
		if(volume == float.NegativeInfinity)
			volume = 1;
	}
	
	public SoundFactoryPrototype prototype {
		get
		{
			return _prototype;
		}
		set
		{
			if(_prototype != null)
				_prototype.Remove(this);
			_prototype = value;
			if(_prototype != null)
				_prototype.Add(this);
		}
	}
	
	private SoundFactoryPrototype _prototype;
	
	/// <summary>
	/// Each ApplyLifetime run takes a new license number; incrementing it makes any older run stop
	/// at its next check.
	/// </summary>
	private int lifetimeLicense = 0;
	
	void Awake()
	{
		ObjectFactoryInstance.MarkAsChanged(this);
	}
	
	void Start()
	{
		if(playOnStart)
			Play();
	}
	
	public void OnSpawn()
	{
		if(onSoundLoopComplete != null)
			Debug.LogWarning(onSoundLoopComplete);
		if(onSoundComplete != null)
			Debug.LogWarning(onSoundComplete);
	}
	
	public void OnRecycle()
	{
		onSoundComplete = null;
		onSoundLoopComplete = null;
		// A pooled sound no longer counts towards its prototype's maxConcurrent.
		prototype = null;
	}

	public SoundFactoryInstance Play()
	{
		// Finite playback on an active object starts a lifetime watcher; infinite loops, and sounds
		// on an inactive object, only cancel any running one.
		if((!source.loop || loops > 0) && gameObject.activeSelf)
			StartCoroutine(ApplyLifetime());
		else
			lifetimeLicense++;
		UpdateVolume();
		UpdatePitch();
		if(!source.isPlaying)
			source.Play();
		return this;
	}
	
	public SoundFactoryInstance Stop()
	{
		source.Stop();
		return this;
	}
	
	void OnEnable()
	{
		if(activeSounds == null)
			activeSounds = new List<SoundFactoryInstance>();
		if(!activeSounds.Contains(this))
			activeSounds.Add(this);
	}
	
	void OnDisable()
	{
		if(activeSounds == null)
			return;
		activeSounds.RemoveAll(delegate(SoundFactoryInstance s) {
			return s == this;
		});
	}
	
	void OnDestroy()
	{
		// Clears looping so a pending lifetime watcher sees the source as non-looping.
		GetComponent<AudioSource>().loop = false;
		if(prototype != null)
			prototype.Remove(this);
		if(channel != null)
			channel.Remove(this);
	}

	public void RemoveSound()
	{
		ObjectFactory.Recycle(gameObject);
	}

	[Obsolete("Use Fade (float target, float time, bool autoDestroyOnSilence)")]
	public Coroutine Fade(float argTime)
	{
		return StartCoroutine(FadeCoroutine(argTime));
	}
	
	IEnumerator FadeCoroutine(float argTime)
	{
		float initVolume = source.volume;
		float phase = 0.0f;
		
		while(phase < 1.0f)
		{
			phase += Time.deltaTime / argTime;
			source.volume = Mathf.Lerp(initVolume, 0.0f, phase);
			yield return null;
		}
		RemoveSound();
	}
	
	public Coroutine Fade(float target, float time, bool autoDestroyOnSilence)
	{
		// Starts from Volume, not source.volume, so the channel and modifier factors stay applied
		// through the fade.
		float initVolume = Volume;
		var options = BBJuice.Options;
		if(!useTimeScale)
			options.UnscaledTime();
		// Only a fade to zero or below removes the sound when autoDestroyOnSilence is set.
		if(autoDestroyOnSilence && target <= 0)
			options.CallbackEnd(delegate(object obj) {
				RemoveSound();
			});
		return BBJuice.Juice(this, delegate(float t) {
			Volume = bbMath.Lerp(initVolume, target, t);
		}, time, options.Single("fade"));
	}
	
	public Coroutine Fade(float target, float time)
	{
		return Fade(target, time, false);
	}
	
	IEnumerator DelayAudio(float time)
	{
		// Pausing keeps the clip from sounding before the delay; Play then resumes it.
		source.Pause();
		yield return new WaitForSeconds(time);
		Play();
	}
	
	IEnumerator ApplyLifetime()
	{
		var license = ++lifetimeLicense;
		var source = this.source;
		if(source != null)
		{
			if(source.clip != null) // Try and pool on the lifetime of the audio
			{
				float length = source.clip.length;
				
				// If we have a reverb component, wait for the decay too
				var reverb = GetComponent<AudioReverbFilter>();
				
				// loops of 0 still runs the body once; with loop set it exits early only when the
				// license changes or the sound cuts.
				for(int l = 0; l < Mathf.Max(loops, 1); l++)
				{
					// Wait for it to start playing
					while(source.time == 0)
					{
						yield return null;
						if(license != lifetimeLicense)
							yield break; // License failure
					}
					float time = source.time;
					
					while(length > source.time) // We don't know unity's fucking rounding errors
					{
						yield return null;
						if(license != lifetimeLicense)
							yield break; // License failure
						// A time of zero or a backward jump means the clip wrapped or stopped,
						// which ends this pass.
						if(source.time == 0 || source.time < time) // Should cut out if the sound has cut and we're just waiting
							break; // Lost it
						time = source.time;
					}

					if(!source.loop)
						break;

					if(onSoundLoopComplete != null)
					{
						onSoundLoopComplete(this, l);
					}
				}

				if(reverb != null)
					yield return new WaitForSeconds(reverb.decayTime);
			}
		}
		
		// onSoundComplete fires before the instance is recycled, so the callback can still read
		// it.
		if(onSoundComplete != null)
			onSoundComplete(this);
		
		RemoveSound();
	}
	
	void UpdatePitch()
	{
		if(source == null)
			return;
		if(useTimeScale)
			source.pitch = pitch * pitchMod * Time.timeScale;
		else
			source.pitch = pitch * pitchMod;
	}
	
	public void UpdateVolume()
	{
		if(source == null)
			return;
		// The channel volume applies only when no mixer group is set; with a group the mixer
		// handles it. Volume 0.5, mod 0.8, channel 0.5 gives 0.2.
		GetComponent<AudioSource>().volume = volume * volumeMod;
		if(Channel != null && audioMixerGroup == null)
		{
			GetComponent<AudioSource>().volume *= Channel.volume;
		}
	}
	
	void UpdatePan()
	{
		if(source == null)
			return;
		source.spatialBlend = panMod;
	}
	
	void UpdateSpread()
	{
		if(source == null)
			return;
		// Spread modifier 0..1 maps to 0..360 degrees.
		source.spread = spreadMod * 360;
	}

	public void UpdatePitchMod()
	{
		float value;
		if(pitchControl != null && pitchControl.UpdateValue(this, out value))
		{
			PitchMod = value;
		}
	}

	public void UpdateVolumeMod()
	{
		float value;
		if(volumeControl != null && volumeControl.UpdateValue(this, out value))
		{
			VolumeMod = value;
		}
	}

	public void UpdateSpreadMod()
	{
		float value;
		if(spreadControl != null && spreadControl.UpdateValue(this, out value))
		{
			SpreadMod = value;
		}
	}
	
	public void UpdatePanMod()
	{
		float value;
		if(panControl != null && panControl.UpdateValue(this, out value))
		{
			PanMod = value;
		}
	}
	
	/// <summary>
	/// Controls are sampled only while playing, so curve values follow normalizedTime.
	/// </summary>
	void Update()
	{
		if(isPlaying)
		{
			UpdatePitchMod();
			UpdateVolumeMod();
			UpdatePanMod();
			UpdateSpreadMod();
		}
	}
	
	public SoundFactoryInstance SetPositionToListener(Vector3 localPosition)
	{
		transform.parent = SoundFactory.Listener.transform;
		transform.localPosition = localPosition;
		return this;
	}
	
	public SoundFactoryInstance SetPositionToListener()
	{
		return SetPositionToListener(Vector3.zero);
	}

	public SoundFactoryInstance SetTransform(Transform parent, Vector3 localPosition)
	{
		transform.parent = parent;
		transform.localPosition = localPosition;
		return this;
	}

	public SoundFactoryInstance SetTransform(Transform parent)
	{
		return SetTransform(parent, Vector3.zero);
	}

	public SoundFactoryInstance SetPosition(Vector3 point, bool keepParent = false)
	{
		if(!keepParent)
			transform.parent = null;
		// The point is remapped relative to the nearest proxy listener when any exist.
		transform.position = SoundFactoryProxyListener.ProxyWorldPosition(point);
		return this;
	}

	public SoundFactoryInstance SetVolume(float volume)
	{
		Volume = volume;
		return this;
	}

	public SoundFactoryInstance SetVolume(float volumeMin, float volumeMax)
	{
		Volume = UnityEngine.Random.Range(volumeMin, volumeMax);
		return this;
	}

	public SoundFactoryInstance SetPitch(float pitch)
	{
		Pitch = pitch;
		return this;
	}

	public SoundFactoryInstance SetPitch(float pitchMin, float pitchMax)
	{
		Pitch = UnityEngine.Random.Range(pitchMin, pitchMax);
		return this;
	}
	
	public SoundFactoryInstance SetLoops(int loops)
	{
		this.loops = loops;
		// Any count except 1, including 0 for infinite, turns on source looping and leaves the
		// count to ApplyLifetime.
		source.loop = !(loops == 1);

		return this;
	}

	public SoundFactoryInstance PlayDelayed(float time)
	{
		StartCoroutine(DelayAudio(time));
		return this;
	}
}
