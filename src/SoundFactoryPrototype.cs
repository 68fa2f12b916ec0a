/*
 * Describes one kind of sound: its clips, its channel name, its mixer group, four controls, spawn
 * limits and prefab sources. GetClip supplies the clip for each play, either stepping through the
 * list, reshuffling at each wrap when randomizeList is set, or picking one at random. Channel is
 * looked up by name in factory.channels, so factory must be assigned before Channel is read. The
 * instances list is kept by the SoundFactoryInstance prototype setter through Add and Remove.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

[System.Serializable]
public class SoundFactoryPrototype
{
	public string name;

	public bool useTimeScale = true;

	public int priority = 128;
	
	public List<AudioClip> clips = new List<AudioClip>();
	
	// Retrieves a random clip from the list
	public bool useCycle;
	public bool randomizeList;

	[System.NonSerialized]
	public int cycleIncrement = 0;

	public string channel;
	public SoundFactoryChannel Channel
	{
		get
		{
			// The cache is refreshed when channel has been renamed. If no channel matches, Find
			// gives null, and every later read searches again.
			if(_channel == null || _channel.name != channel)
				_channel = factory.channels.Find(delegate(SoundFactoryChannel c) {
					return c.name == channel;
				});
			return _channel;
		}
	}
	public SoundFactoryChannel _channel;
	
	// Custom mixer group
	[SerializeField]
	private AudioMixerGroup _customAudioGroup;
	public AudioMixerGroup customAudioGroup
	{
		get
		{
			return _customAudioGroup;
		}
	}
		
	// Controls
	public SoundFactoryControl volumeControl = new SoundFactoryControl(1f, 1f, SoundFactoryControlType.Constant);
	public SoundFactoryControl pitchControl = new SoundFactoryControl(1f, 1f, SoundFactoryControlType.Constant);
	public SoundFactoryControl panControl = new SoundFactoryControl(1f, 1f, SoundFactoryControlType.None);
	public SoundFactoryControl spreadControl = new SoundFactoryControl(1f, 1f, SoundFactoryControlType.None);

	// Determines how many instances of this prototype can be played at one time
	public int maxConcurrent;
	
	// Determines how long at a minimum it takes to play the sound again
	public float minTimeDifference;
	
	public float lastSpawnTime {get; set;}

	// The prefab sources taken from the sound factory
	public List<AudioSource> prefabSources;
	public AudioSource PrefabSource {
		get
		{
			if(prefabSources == null)
				prefabSources = new List<AudioSource>();
			if(prefabSources.Count == 0)
				return null;
			// The int overload of Random.Range excludes its upper bound, so every index stays
			// valid.
			return prefabSources[UnityEngine.Random.Range(0, prefabSources.Count)];
		}
	}

	// Gets the next clip, cycling through the list or picking one at random
	public AudioClip GetClip()
	{
		if(clips == null || clips.Count == 0)
			return null;

		if(useCycle)
		{
			// The clip is taken before any shuffle, so a new order only applies from the next
			// pass. Example with three clips: at index 2 this returns clips[2], shuffles because 3
			// >= 3, then wraps the index to 0.
			AudioClip result = clips[cycleIncrement];
			if(randomizeList && cycleIncrement + 1 >= clips.Count)
			{
				ShuffleClips();
			}
			cycleIncrement = (cycleIncrement + 1) % clips.Count;
			return result;
		}
		else
		{
			return clips[UnityEngine.Random.Range(0, clips.Count)];
		}
	}

	[System.NonSerialized]
	public SoundFactory factory;

	[System.NonSerialized]
	public List<SoundFactoryInstance> instances;

	public void Add(SoundFactoryInstance instance)
	{
		if(instances == null)
			instances = new List<SoundFactoryInstance>();
		if(!instances.Contains(instance))
			instances.Add(instance);
	}

	public void Remove(SoundFactoryInstance instance)
	{
		if(instances != null)
			instances.RemoveAll(delegate(SoundFactoryInstance s) {
				return s == instance;
			});
	}
	
	public void ResetCycle()
	{
		// Restarts the cycle from the first clip and draws a fresh order when randomizeList is
		// set.
		cycleIncrement = 0;
		if(randomizeList)
		{
			ShuffleClips();
		}
	}

	private void ShuffleClips()
	{
		// Each slot, from last to second, swaps with a random slot in 0..i. The i + 1 is needed
		// because the upper bound is exclusive, and it lets a clip stay where it is.
		for(int i = clips.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			AudioClip tmp = clips[i];
			clips[i] = clips[j];
			clips[j] = tmp;
		}
	}
}
