/*
 * Holds an ordered array of scene entries that can each be switched on or off, lists the names of
 * those that have an object set, and can take a copy of another builder's entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RetroBuilder : ScriptableObject {
    [Serializable]
    public class LevelObject {
        [SerializeField]
        protected UnityEngine.Object level;        
        public bool enabled;

		/// <summary>
		/// Returns true for every argument, including null, so the Level setter always stores the
		/// value it is given.
		/// </summary>
		public static bool IsSceneFile(UnityEngine.Object testObject) {
			return true;
		}

        public UnityEngine.Object Level {
            set {
                if (IsSceneFile(value)) {
                    level = value;                    
                }
            }
            get {
                return level;
            }
        }
    }

    public const string tempScriptname = @"/_RetroBuilderDefines.cs";
    public const string defineName = @"/smcs.rsp";
    public const string defineEditorName = @"/gmcs.rsp";

    public LevelObject[] scenes;
    
    public List<string> LevelNames {
        get {
            List<LevelObject> levels = new List<LevelObject>(scenes);
            // Null entries and entries without a Level are dropped, and the remaining names keep
            // the array order; a null scenes array makes the List constructor throw.
            levels.RemoveAll(s => s==null || s.Level == null);
            return levels.ConvertAll<string>(s => s.Level.name);
        }
    }

    public void Copy(RetroBuilder other) {
        // Array.Clone is shallow, so both builders share the same LevelObject instances and a
        // change to an entry shows in both.
        this.scenes = (LevelObject[])other.scenes.Clone();
    }
}
