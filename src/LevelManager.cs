/*
 * Holds the inspector-edited list of levels, each naming the level that follows it, its comic,
 * ambient sound and music arrangement, plus a list of named music arrangements. Static helpers
 * look entries up by index or by name, taking the first entry whose level field matches, and
 * several of them use the currently loaded scene name to find the current entry. Lookups return
 * null or -1 when nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelManager : GlobalObject<LevelManager> {
	
	public List<LevelInstance> levels;
	public List<MusicArrangement> musicArrangements;

	[System.Serializable]
	public class LevelInstance{
		public string level;
		public string targetLevel;
		public int showMap;
		public string comicPanel;
		[SerializeField, HideInInspector]
		string skybox;
		public bool HasComic{ get{ return !string.IsNullOrEmpty(comicPanel); } }
		/// <summary>
		/// A showMap of zero or more counts as set; negative values mean no map.
		/// </summary>
		public bool HasShowMap{ get{ return (showMap >=0); } }

		[SoundPrototype("", "amb")]		
		public string ambientSound;
		
		[SoundPrototype("Music")]
		public string music;
                
		public string musicArrangement;
	}

	[System.Serializable]
	public class MusicArrangement {
		public string name;
		[SoundPrototype("Music", "track")] 
		public List<string> musicTracks;
	}

	[InspectorNote("Level List", "Connection between levels, their flow and comics")]
	public string comicPrefix = "Comic{0}";

	public static LevelInstance GetLevel(int levelIndex){
		// Bounded by the length of the level list.
		if(levelIndex >= 0 && levelIndex < Instance.levels.Count){
			return Instance.levels[levelIndex];
		}
		return null;
	}
	
	public static LevelInstance GetLevel(string levelName){
		return Instance.levels.Find(i=>i.level == levelName);
	}

	public static int GetLevelIndex(string levelName){
		return Instance.levels.FindIndex(i=>i.level == levelName);
	}

	public static int GetNextLevelIndex(string levelName){
		LevelInstance instance = GetLevel(levelName);
		// levelName must be in the list, because its entry's targetLevel is read directly; the
		// result is -1 when that target names no entry.
		return Instance.levels.FindIndex(i=>i.level == instance.targetLevel);
	}

	public static void GotoNextLevel(){
		LevelInstance instance = GetLevel(Application.loadedLevelName);
		// Requires the loaded scene to be listed, and hands loading to LevelLoader by name.
		LevelLoader.LoadLevel(instance.targetLevel);
	}

	public static string GetAmbient(){
		LevelInstance instance = GetLevel(Application.loadedLevelName);
		if (instance != null)
			return instance.ambientSound;
		return string.Empty;
	}
	
	public static MusicArrangement GetMusic(){
		LevelInstance instance = GetLevel(Application.loadedLevelName);
		if (instance != null)
			return Instance.musicArrangements.Find(arr => arr.name == instance.musicArrangement);
		return null;
	}

	public static MusicArrangement GetMusic(string arrangementName){
		return Instance.musicArrangements.Find(arr => arr.name == arrangementName);
	}
}
