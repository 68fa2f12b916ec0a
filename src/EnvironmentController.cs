/*
 * Applies scene lighting from a few inspector colours and runs the level's ambient loop and
 * layered music. The first enabled instance becomes the static Instance. OnEnable replaces any
 * existing ambient and music sounds with the ones LevelManager reports for the level.
 * LoadArrangement cross-fades to a named set of tracks, reusing handles whose track is already
 * playing. UpdateEnvironment recomputes the sun colour and ambient light every frame and on each
 * inspector edit.
 */
using UnityEngine;

using System.Linq;
using System.Collections.Generic;


public class EnvironmentController: MonoBehaviour
{
	[InspectorNote("Lighting")]
	public Light sun;
	public Color ambientColor;

	private SoundFactoryHandle ambientHandle;
	private List<SoundFactoryHandle> musicHandles;

	[InspectorNote("Sound")]
	public string ambientSound = "ambJungleDay";
	[Range(0f, 1f)]
	public float ambientSoundVolume = 0.125f;

	[InspectorNote("Music")]
	public string music = "themeMusic";
	[Range(0f, 1f)]
	public float musicVolume = 0.5f;

	public Color sunTintColor = Color.white;
	public float intensity = 1f;
	[Range(0f, 2f)]
	public float shadowBoost = 1f;
    
    private static EnvironmentController _instance;
    
	public static EnvironmentController Instance
    {
        get
        {
            return _instance;
        }

        private set
        {
            _instance = value;
        }
    }
    
    
    
    void Update()
    {
        UpdateEnvironment();
    
    }    
    
    void Awake() 
    {
        if(_instance == null)
        {
            _instance = this;
        }
    }

    /// <summary>
    /// Only the current Instance clears the field, so disabling a second copy leaves the first one
    /// registered.
    /// </summary>
    void OnDisable()
    {
        if(_instance == this)
        {
            _instance = null;
        }
    }
    

	void OnEnable()
	{
        if(_instance == null)
        {
            _instance = this;
        }

        // Removes ambient and music objects from a previous enable so that enabling again doesn't
        // stack loops.
        if (ambientHandle != null)
        {
            GameObject.Destroy(ambientHandle.instance.gameObject);
        }

		DestroyArrangement();
        
		ambientHandle = SoundFactory.Prefetch(LevelManager.GetAmbient())
			.PlayLoop()
			.RandomPosition()
			.SetVolume(ambientSoundVolume);

		LoadMusicArrangement(LevelManager.GetMusic(), 0.5f);
	}

	private void DestroyArrangement()
	{
		if (musicHandles != null)
		{
			musicHandles.ForEach(h =>
			                     {
				GameObject.Destroy(h.instance.gameObject);
			});
			musicHandles.Clear();
		}
	}

	public void LoadArrangement(string arrangementName)
	{
		LoadMusicArrangement(LevelManager.GetMusic(arrangementName));
	}

	public void LoadArrangement(string arrangementName, float fadeTime)
	{
		LoadMusicArrangement(LevelManager.GetMusic(arrangementName), fadeTime);
	}

	private void LoadMusicArrangement(LevelManager.MusicArrangement arrangement)
	{
		LoadMusicArrangement(arrangement, 0.5f);
	}

	private void LoadMusicArrangement(LevelManager.MusicArrangement arrangement, float fadeTime)
	{
		if (musicHandles == null)
		{
			musicHandles = new List<SoundFactoryHandle>();
		}

		// Handles whose sound object is gone are dropped first, so the lookups below never reach a
		// missing instance.
		musicHandles.RemoveAll(h => h == null || h.instance == null);

		// Tracks absent from the new arrangement fade to zero; a null arrangement fades all of
		// them, and the method stops there.
		musicHandles.ForEach(h => 
		{
			if (arrangement == null || !arrangement.musicTracks.Contains(h.instance.prototype.name))
			{
				h.Fade(0f, fadeTime, true);
			}
		});

		if (arrangement == null)
		{
			return;
		}

		foreach(string track in arrangement.musicTracks)
		{
			// A track that is already playing fades back up over a quarter second; a new one
			// starts silent and fades to musicVolume over fadeTime.
			int index = musicHandles.FindIndex(h => h.instance.prototype.name == track);

			if (index >= 0)
			{
				musicHandles[index].Fade(1f, .25f, false);
			}
			else
			{
				musicHandles.Add(SoundFactory.Prefetch(track).PlayLoop().SetVolume(0f).Fade(musicVolume, fadeTime, false));
			}
		}
	}

	public void UpdateEnvironment()
	{
		if (!enabled) return;

		// The sun colour is the complement of the ambient colour, doubled: ambient (0.5, 0.2, 0.3)
		// with a white tint and intensity 1 gives (1.0, 1.6, 1.4).
		var color = (Color.white - ambientColor) * sunTintColor * intensity * 2f;

		var resultIntensity = (color.r + color.g + color.b) / 3f;
		var maxChannel = Mathf.Max(color.r, color.g, color.b);
		var overflowIntensity = maxChannel - 1f;

		// When a channel goes above 1, every channel is blended toward the brightest with the
		// excess as the bbMath.Lerp weight; in the example above, 1.6 gives a weight of 0.6.
		if (overflowIntensity > 0f)
		{
			color.r = bbMath.Lerp(color.r, maxChannel, overflowIntensity);
			color.g = bbMath.Lerp(color.g, maxChannel, overflowIntensity);
			color.b = bbMath.Lerp(color.b, maxChannel, overflowIntensity);
		}
		
		// Intensity and shadow strength are set to fixed values on every call.
		sun.color                      = color;
		sun.intensity                  = 1.5f;
		sun.shadowStrength             = 0.8f;
		RenderSettings.ambientLight    = ambientColor;
	}

	void OnValidate()
	{
		UpdateEnvironment();

		// Restores the default name when the field is cleared in the inspector.
		if (string.IsNullOrEmpty(ambientSound))
		{
			ambientSound = "ambJungleDay";
		}

		// Pushes volume edits to sounds that are already playing.
		if (ambientHandle != null && ambientHandle.Valid())
		{
			ambientHandle.SetVolume(ambientSoundVolume);
		}

		if (musicHandles != null)
		{
			musicHandles.ForEach(h => h.SetVolume(musicVolume));
		}
	}
}
