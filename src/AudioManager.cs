/*
 * Applies saved volume levels to audio mixer parameters when the component starts. If no
 * PlayerPrefs value exists under a channel's parameter name, the channel first stores its default
 * there. It then sets the mixer parameter to the stored linear volume, converted to decibels by
 * bbMath.VolumeToDB.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

/// <summary>
/// Manages the audio channels in the mixer.
/// Update channels when scene is loaded.
/// </summary>
public class AudioManager : MonoBehaviour 
{
    [System.Serializable]
    public class AudioChannel
    {
        public AudioMixer   audioMixer;
        public float        defaultValue;
        public string       parameter = string.Empty;

        public void Update()
        {
            if (!PlayerPrefs.HasKey(parameter))
                PlayerPrefs.SetFloat(parameter, defaultValue);

            SetLinearVolume(PlayerPrefs.GetFloat(parameter, defaultValue));
        }

        private void SetLinearVolume(float volume)
        {
            audioMixer.SetFloat(parameter, bbMath.VolumeToDB(volume));
        }
    }

    [SerializeField]
    private List<AudioChannel>  channels = new List<AudioChannel>();

	private void Start() 
    {
        channels.ForEach(c => {c.Update();});
	}
}
