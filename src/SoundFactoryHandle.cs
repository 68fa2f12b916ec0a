using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A null-tolerant wrapper: every call checks Valid() and does nothing when the instance is gone,
/// so chained calls never throw on a missing sound.
/// </summary>
public class SoundFactoryHandle
{
	public SoundFactoryHandle(SoundFactoryInstance instance, string status, string prototype)
	{
		this.instance = instance;
		this.status = status;
	}
	
	public SoundFactoryInstance instance;
	public string status;
	
	public SoundFactoryInstance.SoundAction onSoundComplete
	{
		get
		{
			if(Valid())
				return instance.onSoundComplete;
			return null;
		}
	}
	
	public SoundFactoryInstance.SoundLoopAction onSoundLoopComplete
	{
		get
		{
			if(Valid())
				return instance.onSoundLoopComplete;
			return null;
		}
	}
	
	public bool IsPlaying
	{
		get
		{
			return Valid() ? instance.source.isPlaying : false;
		}
	}
	
	// Returns the length of the clip, fixed to the current pitch
	public float LengthFromPitch
	{
		get
		{
			if(!Valid())
				return 0;
			// A pitch of 2 halves the audible length, so a 4 second clip reports 2.
			return instance.length / instance.Pitch;
		}
	}
	
	public delegate void SoundAction(SoundFactoryHandle instance);
	
	public bool Valid()
	{
		return instance != null;
	}
	
	public SoundFactoryHandle SetPositionToListener(Vector3 localPosition)
	{
		if(Valid())
			instance.SetPositionToListener(localPosition);
		return this;
	}

	public SoundFactoryHandle SetPositionToListener()
	{
		return SetPositionToListener(Vector3.zero);
	}

	public SoundFactoryHandle SetTransform(Transform parent, Vector3 localPosition)
	{
		if(Valid())
			instance.SetTransform(parent, localPosition);
		return this;
	}

	public SoundFactoryHandle SetTransform(Transform parent)
	{
		return SetTransform(parent, Vector3.zero);
	}

	// If your transform is dynamic, call our update function on that transform from LateUpdate()
	public SoundFactoryHandle SetPosition(Vector3 point, bool keepParent = false)
	{
		if(Valid())
			instance.SetPosition(point, keepParent);
		return this;
	}
	
	// If your volume variable is dynamic, call our update function on that transform from Update()
	public SoundFactoryHandle SetVolume(float volume)
	{
		if(Valid())
			instance.Volume = volume;
		return this;
	}

	// If your volume variable is dynamic, call our update function on that transform from Update()
	public SoundFactoryHandle SetVolume(float volumeMin, float volumeMax)
	{
		if(Valid())
			instance.SetVolume(volumeMin, volumeMax);
		return this;
	}

	// If your pitch variable is dynamic, call our update function on that transform from Update()
	public SoundFactoryHandle SetPitch(float pitch)
	{
		if(Valid())
			instance.Pitch = pitch;
		return this;
	}

	// Scale the sounds pitch relative to the fixed length given
	public SoundFactoryHandle SetPitchByLength(float length)
	{
		// Pitch becomes clip length over target length; a 3 second clip fit into 1.5 seconds plays
		// at pitch 2.
		if(Valid())
			instance.Pitch = instance.length / length;
		return this;
	}
	
	// If your pitch variable is dynamic, call our update function on that transform from Update()
	public SoundFactoryHandle SetPitch(float pitchMin, float pitchMax)
	{
		if(Valid())
			instance.SetPitch(pitchMin, pitchMax);
		return this;
	}

	// Controls how many loops you want to play
	// 0 is infinite, 1 is play through once and stop, 2 is play through once and repeat once, etc.
	public SoundFactoryHandle SetLoops(int loops)
	{
		if(Valid())
			instance.SetLoops(loops);
		return this;
	}
	
	/// <summary>
	/// Forces a single play; any loop count set earlier is overwritten with 1.
	/// </summary>
	public SoundFactoryHandle Play(float delay)
	{
		if(Valid())
		{
			instance.gameObject.SetActive(true);
			instance.source.enabled = true;
			instance.SetLoops(1);
			instance.PlayDelayed(delay);
		}
		return this;
	}

	/// <summary>
	/// Forces infinite looping with loops set to 0.
	/// </summary>
	public SoundFactoryHandle PlayLoop(float delay)
	{
		if(Valid())
		{
			instance.gameObject.SetActive(true);
			instance.source.enabled = true;
			instance.SetLoops(0);
			instance.PlayDelayed(delay);
		}
		return this;
	}
	
	public SoundFactoryHandle DelayedAction(float delay, SoundAction action)
	{
		// Runs on the BBJuice coroutine host so the delay survives the sound being disabled; the
		// action gets this handle, which may no longer be valid.
		if(action != null)
			BBJuice.Instance.StartCoroutine(StartDelayedAction(delay, action));
		return this;
	}
	
	IEnumerator StartDelayedAction(float delay, SoundAction action)
	{
		yield return new WaitForSeconds(delay);
		action(this);
	}
	
	public SoundFactoryHandle Play()
	{
		if(Valid())
		{
			instance.gameObject.SetActive(true);
			instance.source.enabled = true;
			instance.SetLoops(1);
			instance.Play();
		}
		return this;
	}
	
	public SoundFactoryHandle PlayLoop()
	{
		if(Valid())
		{
			instance.gameObject.SetActive(true);
			instance.source.enabled = true;
			instance.SetLoops(0);
			instance.Play();
		}
		return this;
	}
	
	/// <summary>
	/// Loops the given number of times, 0 for ever, as SoundFactorySpawner asks.
	/// </summary>
	public SoundFactoryHandle PlayLoop(int loops)
	{
		if(Valid())
		{
			instance.gameObject.SetActive(true);
			instance.source.enabled = true;
			instance.SetLoops(loops);
			instance.Play();
		}
		return this;
	}
	
	public SoundFactoryHandle Stop()
	{
		if(Valid())
			instance.Stop();
		return this;
	}
	
	public SoundFactoryHandle Fade(float target, float time, bool autoDestroyOnSilence = false)
	{
		if(Valid())
			instance.Fade(target, time, autoDestroyOnSilence);
		return this;
	}

	/// <summary>
	/// Sets a random start point in the clip.
	/// </summary>
	public SoundFactoryHandle RandomPosition()
	{
		if(Valid())
			instance.normalizedTime = UnityEngine.Random.value;
		return this;
	}
	
	// This function in called when the sound has fired once
	public SoundFactoryHandle OnComplete(SoundFactoryInstance.SoundAction callback)
	{
		if(Valid())
			instance.onSoundComplete = callback;
		return this;
	}
	
	// This function in called each time a loop of the sound has finished
	public SoundFactoryHandle OnLoopComplete(SoundFactoryInstance.SoundLoopAction callback)
	{
		if(Valid())
			instance.onSoundLoopComplete = callback;
		return this;
	}
	
	// This function instantly removes the sound on the SoundFactoryHandle
	public SoundFactoryHandle Remove()
	{
		if(Valid())
			instance.RemoveSound();
		return this;
	}
}
