using System;
using System.Collections.Generic;
using UE = UnityEngine;
using UII = UnityEngine.UI;

public class SafeLoader : UE.MonoBehaviour {
    private static SafeLoader instance;

    public SafeLoader () {
    }
    /// <summary>
    /// Lazily finds an existing SafeLoader in the scene, or creates one on a new GameObject, and
    /// caches it in the static field.
    /// </summary>
    private static SafeLoader Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<SafeLoader>();
                if (instance == null) {
                    instance = new UE.GameObject("SafeLoader").AddComponent<SafeLoader>();
                }
            }
            return instance;
        }
    }
    public static void SafeLoad (string levelName) {
        Instance.Load(levelName);
    }
    private void Load (string levelName) {
        StartCoroutine(this.LoadLevel(levelName));
    }
    private System.Collections.IEnumerator LoadLevel (string levelName) {
        // Unloading the current level first lets its assets count as unused for the next step.
        UE.Application.UnloadLevel(UE.Application.loadedLevelName);
        yield return UE.Resources.UnloadUnusedAssets();
        LevelLoader.LoadLevel(levelName);
        // After destruction, the cached instance compares equal to null, so the next call creates
        // a fresh loader.
        UE.Object.Destroy(this.gameObject);
    }
}
