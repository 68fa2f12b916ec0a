/*
 * Drives the achievement cache from Unity's lifecycle: it initializes the cache at Start and
 * updates it every frame. Its static resets change the current profile and save it at once.
 */
using UnityEngine;
using PelviVio;

public class Profiles : ProfileController<Profiles, Profile> {
	// Awake
	protected override void Awake()
	{
		base.Awake();
		this.gameObject.hideFlags = HideFlags.DontSave;
	}
	
	void Start()
	{
		AchievementCache.Initialize();
	}
	
	void Update()
	{
		AchievementCache.Update();
	}
	
	void OnApplicationQuit()
	{
		Debug.Log("Cleaning Profiles...");
		Destroy(this.gameObject);
		this.gameObject.hideFlags = HideFlags.None;
	}
	
	
	public static void ResetBeat()
	{
		CurrentProfile.beatCollection.Clear();
		SaveProfile(CurrentProfile);
	}
	
	
	public static void ResetProfile()
	{
		// Re-initializes with the profile's own index, so the profile is reset in place.
		CurrentProfile.Initialize(CurrentProfile.index);
		SaveProfile(CurrentProfile);
	}
}
