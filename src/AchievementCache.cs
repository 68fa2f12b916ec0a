/*
 * Queues achievement progress in a static list and reports it to Unity's Social platform, with
 * reports spread at least a second apart. Initialize starts authentication; on success the
 * achievements are loaded, and each successful report loads them again. UpdateProgress records or
 * raises an entry and gives it a report time. Each Update call posts at most one entry that is
 * due. Complete posts at once and drops the entry.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

public class AchievementCache {
    public class AchievementEntry {
        public string name;
        public float progress;
        /// <summary>
        /// Unscaled time after which Update may post this entry; Post sets it to 0, which marks the
        /// entry as already reported.
        /// </summary>
        public float reportTime;
    }

    public const float BUFFER_TIME = 1.0f;

    /// <summary>
    /// Counts UpdateProgress calls since the last Update reset it to 1, so several updates in one
    /// frame get report times a second apart.
    /// </summary>
    static int _updatesThisFrame = 0;
    static bool _socialAuthenticated = false;
    static List<AchievementEntry> _entries = null;

    static float ReportTime {
        get {
            // Example: at unscaledTime 10.3 with the counter at 1 this gives ceil(11.3) = 12, and
            // the next update in the same frame gets ceil(12.3) = 13.
            return Mathf.Ceil(Time.unscaledTime + (BUFFER_TIME * _updatesThisFrame));
        }
    }
    

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    public static void Initialize() {
        Social.localUser.Authenticate( OnSocialAuthenticate );
    }

    static void OnSocialAuthenticate( bool success ) {
        _socialAuthenticated = success;

        if( !_socialAuthenticated ) {
            Debug.LogError( "Failed to Authenticate social platform" );
        } else {
            Start();
        }
    }

    static void Start() {
        Debug.Log( "====== Achievement Cache started...." );

        UpdateCache();
    }

    static void UpdateCache() {
        Social.LoadAchievements( OnSocialLoadAchievements );
    }

    /// <summary>
    /// Updates the progress.
    /// </summary>
    /// <param name="achievement">Achievement.</param>
    /// <param name="progress">Progress.</param>
    public static void UpdateProgress( string achievement, float progress ) {
        if( _entries == null ) {
            _entries = new List<AchievementEntry>();
        }

        AchievementEntry entry = _entries.Find( en => en.name == achievement );

        if( entry != null ) {
            // Progress never goes down. A posted entry (reportTime 0) is scheduled again, while a
            // pending one keeps its earlier time.
            entry.progress = Mathf.Max( entry.progress, progress );

            if( entry.reportTime <= 0 ) {
                entry.reportTime = ReportTime;
            }
        } else {
            entry = new AchievementEntry();
            entry.name = achievement;
            entry.progress = progress;
            entry.reportTime = ReportTime;

            _entries.Add( entry );
        }

        _updatesThisFrame++;
    }

    /// <summary>
    /// Complete the specified achievement.
    /// </summary>
    /// <param name="achievement">Achievement.</param>
    public static void Complete( string achievement ) {
        // Completion is reported even when no progress was queued before.
        if( _entries == null ) 
            _entries = new List<AchievementEntry>();

        AchievementEntry entry = _entries.Find( en => en.name == achievement );

        // A new entry made here is not added to the list; it only carries the name and full
        // progress to Post.
        if( entry == null ) {
            entry = new AchievementEntry();
            entry.name = achievement;
            entry.progress = 1.0f;
            entry.reportTime = ReportTime;
        }

        entry.progress = 1.0f;

        Post( entry );

        // The entry leaves the queue here whether or not Post found the user authenticated.
        _entries.RemoveAll( en => en == entry );
    }

    public static void Update() {
        if( _entries == null )
            return;

        bool posted = false;
        // Reset to 1, not 0, so updates queued after this call are scheduled at least one
        // BUFFER_TIME ahead.
        _updatesThisFrame = 1;

        for( int i = 0; i < _entries.Count; ++i ) {
			// Only the first due entry is posted per call; every pending entry after it in the
			// list is pushed back one second so that reports stay spread out.
			if( !posted && _entries[i].reportTime > 0 && _entries[i].reportTime < Time.unscaledTime ) {
                Post( _entries[i] );
                posted = true;
            } else if( posted && _entries[i].reportTime > 0 ) {
                _entries[i].reportTime++;
            }
        }
    }

    private static void Post( AchievementEntry achievement ) {
        if( Social.localUser.authenticated ) {
            // Entries hold progress as a 0..1 fraction, but ReportProgress takes a percentage, so
            // 0.5 is sent as 50.
            float progress = achievement.progress * 100.0f;
            Social.ReportProgress( achievement.name, progress, OnReportDone );
            achievement.reportTime = 0.0f;

            // Sorts by report time in descending order, so posted entries (time 0) move to the end
            // of the list.
            _entries.Sort( ( a, b ) => b.reportTime.CompareTo( a.reportTime ) );
        }
    }

    static void OnReportDone( bool success ) {
        if( !success ) {
            Debug.Log( "Failed achievement report" );
        } else {
            UpdateCache();
        }
    }

    static void OnSocialLoadAchievements( IAchievement[] achievements ) {
    }
}
