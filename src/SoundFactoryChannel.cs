/*
 * Keeps a named volume level in PlayerPrefs under the playerPreference key, falling back to
 * defaultValue when the key is unset. Setting volume stores the new level and then calls
 * UpdateVolume on each sound in instances. Sounds join and leave that list through Add and Remove,
 * which SoundFactoryInstance calls from its Channel setter and OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

[System.Serializable]
public class SoundFactoryChannel
{
	public SoundFactoryChannel(string name, string playerPreference, float defaultValue)
	{
		this.name = name;
		this.playerPreference = playerPreference;
		this.defaultValue = defaultValue;
	}
	
	public void Initialize(SoundFactory factory)
	{
	}
	
	public string name;
	public string playerPreference;
	
	[Range(0.0f, 1.0f)]
	public float defaultValue = 1.0f;
	
	public AudioMixerGroup audioMixerGroup;
	
	public float volume
	{
		get
		{
			return PlayerPrefs.GetFloat(playerPreference, defaultValue);
		}
		set
		{
			PlayerPrefs.SetFloat(playerPreference, value);
			
			// When nothing is registered, this gathers the active sounds whose channel has the
			// same name, so a changed setting still reaches them. The match is by name, not by
			// reference.
			if((instances == null || instances.Count == 0) && SoundFactoryInstance.ActiveSounds != null)
				instances = SoundFactoryInstance.ActiveSounds.FindAll(delegate(SoundFactoryInstance s){
					return s.Channel != null && s.Channel.name == name;
				});

			if(instances != null)
			{
				foreach(var instance in instances)
				{
					instance.UpdateVolume();
				}
			}
		}
	}
	
	[System.NonSerialized]
	public List<SoundFactoryInstance> instances;
	
	public void Add(SoundFactoryInstance instance)
	{
		if(instances == null)
			instances = new List<SoundFactoryInstance>();
		// Destroyed sounds compare equal to null under Unity's equality, so they are pruned here
		// before the new one is added.
		instances.RemoveAll(delegate(SoundFactoryInstance i) {
			return i == null;
		});
		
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
}
