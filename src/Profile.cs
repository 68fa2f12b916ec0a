using UnityEngine;
using PelviVio;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Saved per-player state. Setters for level transition and first-run flags write the whole profile
/// to storage on each assignment.
/// </summary>
public class Profile : ProfileData {
	// Last and Next Level Transition Data
	protected int _lastLevel, _nextLevel;
	
	// Is this their first time playing the game?
	protected bool _firstTimeRun, _seenComicInstructions;
	
	// Metrics for badges and stats
	public MetricFloat metrics;
	public MetricInt intMetrics;
	
	// Achievements
	public MetricFloat achievements;
	public List<string> newAchievements;
	
	// Seen Intros
	public List<string> seenIntros;
	// Seen Tutorials
	public List<string> seenTutorials;
	// Collection Percentage
	public MetricInt beatCollection;
	// Picked up bananas
	public MetricInt bananaCollection;
	// Gold Star
	public MetricInt stars;
	// Level Time
	public MetricFloat levelTimes;
	// List of unlocked levels that appear greyed out
	public List<int> unlockedLevels;
	private string _username = "nothing";
	
	// Start with a fresh profile
	public Profile() {
		// Index -1 marks a profile not yet tied to a save slot.
		Initialize(-1);
	}
	
	// Is this an anonymous online profile?
	public bool OnlineProfile { get; set; }
	
	// Get/Set LastLevel
	public int lastLevel {
		get { return _lastLevel; }
		set { _lastLevel = value; Profiles.SaveCurrentProfile (); } 
	}
	// Get/Set NextLevel
	public int nextLevel {
		get { return _nextLevel; }
		set { _nextLevel = value; Profiles.SaveCurrentProfile (); } 
	}
	// Get/Set FirstTimeRun
	public bool firstTimeRun {
		get { return _firstTimeRun; }
		set { _firstTimeRun = value; Profiles.SaveCurrentProfile (); } 
	}
	
	// Get/Set seenComicInstructions
	public bool seenComicInstructions {
		get { return _seenComicInstructions; } 
		set { _seenComicInstructions = value; Profiles.SaveCurrentProfile (); }
	}
	
	// Get/Set Username
	public string username {
		// Blank or whitespace-only names fall back to a one-based label, so index 0 reads "Player
		// 1". A null name would throw here.
		get { return string.IsNullOrEmpty(_username.Trim()) ? string.Format("Player {0}", index + 1) : _username; }
		set { _username = value; }
	}
	
	// Let Metrics Classes be initialized
	public override void Initialize (int index) {
		base.Initialize (index);
		metrics = new MetricFloat();
		achievements = new MetricFloat();
		beatCollection = new MetricInt();
		bananaCollection = new MetricInt();
		levelTimes = new MetricFloat();
		// Level 0 is always unlocked on a fresh profile.
		unlockedLevels = new List<int>() { 0 };
		stars = new MetricInt();
		intMetrics = new MetricInt();
		newAchievements = new List<string>();
		seenIntros = new List<string>();
		seenTutorials = new List<string>();

		_lastLevel = 0;
		// -1 means no pending next level.
		_nextLevel = -1;
		_firstTimeRun = true;
		_seenComicInstructions = false;
	}
	
	// Load our data
	public override void FromJsonObject(JsonObject obj) {
		JsonElement jsonElement;
		// Each metric block is optional so older saves without a key still load with empty
		// metrics.
		if (obj.TryGetValue ("metrics", out jsonElement)) {
			metrics = new MetricFloat (jsonElement);
		} else {
			metrics = new MetricFloat ();
		}
		if (obj.TryGetValue ("achievements", out jsonElement)) {
			achievements = new MetricFloat (jsonElement);
		} else {
			achievements = new MetricFloat ();
		}
		if (obj.TryGetValue ("beatCollection", out jsonElement)) {
			beatCollection = new MetricInt (jsonElement);
		} else {
			beatCollection = new MetricInt ();
		}
		if (obj.TryGetValue ("bananaCollection", out jsonElement)) {
			bananaCollection = new MetricInt (jsonElement);
		} else {
			bananaCollection = new MetricInt ();
		}
		if (obj.TryGetValue ("stars", out jsonElement)) {
			stars = new MetricInt (jsonElement);
		} else {
			stars = new MetricInt ();
		}
		if (obj.TryGetValue ("intMetrics", out jsonElement)) {
			intMetrics = new MetricInt (jsonElement);
		} else {
			intMetrics = new MetricInt();
		}
		if (obj.TryGetValue ("levelTimes", out jsonElement)) {
			levelTimes = new MetricFloat (jsonElement);
		} else {
			levelTimes = new MetricFloat ();
		}
		if (obj.TryGetValue ("username", out jsonElement)) {
			_username = jsonElement.AsString ();
		} else {
			// Saves without a username get this placeholder, which is not blank and so is shown as
			// is.
			_username = "Who R U ?";
		}
		unlockedLevels = LoadIntData (obj, "unlockedLevels");
		// Restores level 0 if a save dropped it, keeping the list sorted so LastUnlockedLevel
		// stays correct.
		if(!unlockedLevels.Contains(0)) {
			unlockedLevels.Add(0);
			unlockedLevels.Sort((a,b)=>a.CompareTo(b));
		}
		newAchievements = LoadStringData (obj, "newAchievements");
		seenIntros = LoadStringData (obj, "seenIntros");
		seenTutorials = LoadStringData (obj, "seenTutorials");

		_lastLevel = LoadInt (obj, "lastLevel");
		_nextLevel = LoadInt (obj, "nextLevel");
		_firstTimeRun = LoadBool (obj, "firstTimeRun");
		_seenComicInstructions = LoadBool (obj, "seenComicInstructions");
	}

	// Build our Json object
	public override JsonObject ToJsonObject() {
		// Keys here must match the names read back in FromJsonObject.
		JsonObject obj = base.ToJsonObject();
		obj.Add ("metrics", metrics.ToJson());
		obj.Add ("intMetrics", intMetrics.ToJson());
		obj.Add ("achievements", achievements.ToJson());
		obj.Add ("beatCollection", beatCollection.ToJson());
		obj.Add ("bananaCollection", bananaCollection.ToJson());
		obj.Add ("levelTimes", levelTimes.ToJson());
		obj.Add ("stars", stars.ToJson());
		obj.Add ("unlockedLevels", SaveData(unlockedLevels));
		obj.Add ("newAchievements", SaveData(newAchievements));
		obj.Add ("seenIntros", SaveData(seenIntros));
		obj.Add ("seenTutorials", SaveData(seenTutorials));
		obj.Add ("lastLevel", _lastLevel);
		obj.Add ("nextLevel", _nextLevel);
		obj.Add ("firstTimeRun", firstTimeRun);
		obj.Add ("seenComicInstructions", seenComicInstructions);
		obj.Add ("username", _username);
		return obj;
	}
	
	// Unlock the level by given index
	public void UnlockLevel(int levelIndex) {
		if (this.unlockedLevels == null) {
			this.unlockedLevels = new List<int>();
		}
		// Already-unlocked levels return early, so the analytics event and the new-level marker
		// fire only once per level.
		if(IsLevelUnlocked(levelIndex)) {
			Debug.Log("Unlocked");
			return;
		}
		GA.API.Design.NewEvent(string.Format("Unlocked:Level:{0}", levelIndex));
		this.unlockedLevels.Add(levelIndex);
		// Sorting keeps the highest level last for LastUnlockedLevel.
		this.unlockedLevels.Sort((x,y) => { return x-y; });
		Profiles.SaveCurrentProfile();
		ShowNewLevel(levelIndex);
	}
	
	// The unlocked levels are kept sorted, so the last entry is the highest unlocked level
	public int LastUnlockedLevel() {
		if(this.unlockedLevels != null && this.unlockedLevels.Count > 0) {
			return unlockedLevels[unlockedLevels.Count - 1];
		}
		// Returns 0 for a null or empty list, the same as when only level 0 is unlocked.
		return 0;
	}
	
	// Is this level unlocked?, this will check for this in the unlockedLevels list
	public bool IsLevelUnlocked(int levelIndex) {
		return this.unlockedLevels != null && this.unlockedLevels.Contains(levelIndex);
	}
	
	// Clear Unlocked Levels, zeroes it out
	public void ClearUnlockedLevels() {
		if(this.unlockedLevels == null) return;
		// Clearing also removes level 0, which comes back only on the next load.
		this.unlockedLevels.Clear();
		Profiles.SaveCurrentProfile();
	}
	
	// Get the index of the new level, returns -1 if there is none.
	public int GetNewLevel() {
		// The marker lives in intMetrics under "newLevel", with -1 meaning none.
		return this.intMetrics.Get("newLevel", -1);
	}
	
	// Is this the new level?
	public bool IsLevelNew(int levelIndex)
	{
		return this.GetNewLevel() == levelIndex;
	}
	
	// Does this profile have a new level?
	public bool HasNewLevel()
	{
		return this.GetNewLevel() >= 0;
	}
	
	// Set the new level index to 'levelIndex'
	private void ShowNewLevel(int levelIndex)
	{
		// SetMaximum keeps the highest index, so unlocking level 3 then level 2 leaves 3 as the
		// new level.
		this.intMetrics.SetMaximum("newLevel", levelIndex);
		Profiles.SaveCurrentProfile();
	}
	
	// Clear the new level no matter what
	public void ClearNewLevel()
	{
		this.intMetrics.Set("newLevel", -1);
		Profiles.SaveCurrentProfile();	
	}
	
	// Set the number of stars for a given level
	public void SetStars(string levelName, int starCount) {
		// Keeps the best star count only and does not save by itself.
		this.stars.SetMaximum(levelName, starCount);
	}
	
	// Has the profile ever beaten the collectible(pickupitem) in a level?
	public bool HasBeat(string levelName, PickupItem type)
	{
		// We know the collectibles are 500-502, so we can easily just convert this to a bit shift
		// 001(1)(1 -> 500), 010(2)(1 -> 501), 100(4)(1 -> 502), so we can keep storing this uniquely in 
		// one level.
		var bit = 1 << (type - PickupItem.BeatBlock_B);
		
		// Get the mask
		var mask = this.beatCollection.Get(levelName, 0);
		return (mask & bit) > 0;
	}
	
	// Collect the beat and set the mask
	public void CollectBeat(string levelName, PickupItem type)
	{
		// Same bit layout as HasBeat. ORing keeps earlier collectibles, e.g. mask 1 plus type 502
		// gives 5.
		var bit = 1 << (type - PickupItem.BeatBlock_B);
		var mask = this.beatCollection.Get(levelName, 0);
		this.beatCollection.Set(levelName, mask | bit);
		Profiles.SaveProfile(this);
	}
	
	// Get total bananas collected in all levels
	public int TotalBananas {
		get {
			int total = 0;
			foreach(var kv in this.bananaCollection.metrics)
				total += kv.Value;
			return total;
		}
	}
	
	// Total star score
	public int TotalStars {
		get {
			int total = 0;
			foreach(var kv in this.stars.metrics)
				total += kv.Value;
			return total;
		}
	}
	
	// Test achievement against your 'current gained progress' to 'total expected progress'
	public void TestAchievement(string achievement, float current, float total)
	{
		// Completed achievements are skipped so the completion steps below run once.
		if(this.achievements.Get(achievement, 0f) >= 1) return;
		// Progress is a 0..1 ratio that never goes down, e.g. 25 of 50 stores 0.5. A zero total
		// gives NaN or infinity before clamping.
		var maximum = this.achievements.SetMaximum(achievement, Mathf.Clamp01(current/total));
		if(maximum >= 1) {
			NewAchievement(achievement);
			// Brackets are trimmed from the name for analytics and the cache, but the lookup below
			// uses the full name.
			GA.API.Design.NewEvent("Achievement" + achievement.Trim(new char[] {'[', ']'}));
			AchievementCache.Complete(achievement.Trim(new char[] {'[', ']'}));
			MessageAchievement.Send(GlobalObject<AchievementController>.Instance.achievements.Find(a=>a.name == achievement));
			Profiles.SaveCurrentProfile();
		} else {
			AchievementCache.UpdateProgress(achievement.Trim(new char[] {'[', ']'}), maximum);
		}
	}
	
	/// <summary>
	/// Returns 0 for achievements never tested.
	/// </summary>
	public float AchievementProgress(string achievement)
	{
		return this.achievements.Get(achievement, 0f);
	}
	
	// Declare a new achievement and save the file
	public void NewAchievement(string achievement)
	{
		if(this.newAchievements == null) {
			this.newAchievements = new List<string>();
		}
		// Duplicates are ignored, so each achievement is queued once.
		if(!this.newAchievements.Contains(achievement)) {
			this.newAchievements.Add(achievement);
		}
		Profiles.SaveCurrentProfile();
	}
	
	// Has this player achieved something?
	public bool HasNewAchievements()
	{
		return this.newAchievements != null && this.newAchievements.Count > 0;
	}
	
	// Pop a new achievement
	public AchievementItem PopNewAchievement()
	{
		if(this.newAchievements == null) return null;
		if(this.newAchievements.Count > 0) {
			AchievementItem item = null;
			// Returns null if the controller has no achievement by that name, but the entry is
			// still removed.
			item = GlobalObject<AchievementController>.Instance.achievements.Find(a=>a.name == this.newAchievements[0]);
			this.newAchievements.RemoveAt(0);
			Profiles.SaveCurrentProfile();
			return item;
		}
		return null;
	}
	
	// Has this player seen the intro for this level?
	public bool HasSeenIntro(string level)
	{
		// Assumes seenIntros is not null, which Initialize and loading ensure.
		return this.seenIntros.Contains(level);
	}
	
	// Mark as this player having seen the intro for this level, also saves the file
	public void SeenIntro(string level)
	{
		if(!this.seenIntros.Contains(level))
		{
			this.seenIntros.Add(level);
		}
		Profiles.SaveCurrentProfile();
	}
	
	// Has the player completed the tutorial by chance?
	public bool WasTutorialCompleted(string tutorialName)
	{
		return this.seenTutorials.Contains(tutorialName);
	}
	
	// Mark as completed
	public void CompletedTutorial(string tutorialName)
	{
		if(!this.seenTutorials.Contains(tutorialName))
		{
			this.seenTutorials.Add(tutorialName);
		}
	}
}
