/*
 * Stores numbered player profiles in PlayerPrefs as JSON, guarded by a salted MD5 hash, with a
 * static per-index cache and one current profile. ProfileData is the base for game-specific
 * profiles: subclasses override Initialize, FromJsonObject and ToJsonObject, and build on the
 * static load/save helpers and the MetricFloat and MetricInt dictionaries. ProfileController reads
 * its settings through the GlobalObject singleton. GetProfile goes to LoadProfile, which checks
 * the hash and parses the JSON, or to CreateProfile, which builds and saves a new profile; both
 * cache the result.
 */
using PelviVio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Added functinality to the ProfileData class to save out to disk.
/// </summary>
[System.Serializable]
public class ProfileData : IJsonSerializable
{
	/// <summary>
	/// Slot number of this profile, used both as the position in the controller's profiles array
	/// and as the number in its PlayerPrefs key; Initialize sets it.
	/// </summary>
	public int index;

    /// <summary>
    /// Named float values. Each change made through Add, Set, SetMaximum or SetMinimum constructs a
    /// MessageProfileMetricChanged, whose constructor sends it with the new and previous value.
    /// </summary>
    [System.Serializable]
    public class MetricFloat
    {
        #region Vars
        // A dictionary of source names and values.
        public Dictionary<string, float> metrics;
        #endregion

        #region Constructors
        public MetricFloat()
        {
            metrics = new Dictionary<string, float>();
        }

        /// <summary>
        /// A JSON null gives an empty dictionary, and entries whose value is not a primitive, such
        /// as nested objects or arrays, are skipped.
        /// </summary>
        public MetricFloat(JsonElement jsonElement)
        {
            metrics = new Dictionary<string, float>();
            if (jsonElement.IsJsonNull)
                return;

            JsonObject jsonObject = jsonElement.AsJsonObject();
            foreach(KeyValuePair<string, JsonElement> element in jsonObject)
            {
                if (element.Value.IsJsonPrimitive)
                    metrics.Add(element.Key, element.Value.AsFloat());
            }
        }
        #endregion

        #region Conversion methods
        public JsonElement ToJson()
        {
            return Json.ElementFromObject(metrics);
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Add a metric value for source.
        /// </summary>
        /// <param name="metricName">Where the value came from.</param>
        /// <param name="metricValue">The value to add.</param>
        /// <returns>The new value for source.</returns>
        public float Add(string metricName, float metricValue)
        {
            // A missing key is handed to Set, so the message reports a previous value of 0. For an
            // existing key, with xp at 10, Add("xp", 5) stores 15 and sends new 15, last 10,
            // difference 5.
            if (metrics == null || !metrics.ContainsKey(metricName))
                return Set(metricName, metricValue);

            float metricLastValue = metrics[metricName];
            metrics[metricName] += metricValue;
            MessageProfileMetricChanged.Send(metricName, metrics[metricName], metricLastValue);
            return metrics[metricName];
        }

        /// <summary>
        /// Sends a message on every call, even when the new value equals the stored one.
        /// </summary>
        public float Set(string metricName, float metricValue)
        {
            if (metrics == null)
                metrics = new Dictionary<string, float>();

            float metricLastValue = 0.0f;
            if (metrics.ContainsKey(metricName))
            {
                metricLastValue = metrics[metricName];
                metrics[metricName] = metricValue;
            }
            else
                metrics.Add(metricName, metricValue);
            MessageProfileMetricChanged.Send(metricName, metricValue, metricLastValue);
            return metricValue;
        }

        /// <summary>
        /// Sends a message only when the stored value actually rises. With 8 stored, SetMaximum(8 →
        /// 5) keeps 8 and sends nothing, while 12 stores 12 and sends last 8.
        /// </summary>
        public float SetMaximum(string metricName, float metricValue)
        {
            if (metrics == null || !metrics.ContainsKey(metricName))
                return Set(metricName, metricValue);

            float metricLastValue = metrics[metricName];
            metrics[metricName] = Mathf.Max(metrics[metricName], metricValue);
            if(metricLastValue != metrics[metricName])
                MessageProfileMetricChanged.Send(metricName, metrics[metricName], metricLastValue);
            return metrics[metricName];
        }

        /// <summary>
        /// Mirror of SetMaximum: keeps the smaller value and sends a message only when the stored
        /// value falls.
        /// </summary>
        public float SetMinimum(string metricName, float metricValue)
        {
            if (metrics == null || !metrics.ContainsKey(metricName))
                return Set(metricName, metricValue);

            float metricLastValue = metrics[metricName];
            metrics[metricName] = Mathf.Min(metrics[metricName], metricValue);
            if (metricLastValue != metrics[metricName])
                MessageProfileMetricChanged.Send(metricName, metrics[metricName], metricLastValue);
            return metrics[metricName];
        }

        /// <summary>
        /// Gets a value or the default if it's not in the dictionary.
        /// </summary>
        public float Get(string metricName, float defaultValue)
        {
            // A null dictionary and a missing key both yield the default without adding the key.
            if (metrics == null || !metrics.ContainsKey(metricName))
                return defaultValue;

            return metrics[metricName];
        }

        public float Get(string metricName)
        {
            return Get(metricName, 0.0f);
        }

        /// <summary>
        /// Does just what it says on the tin.
        /// </summary>
        public void Clear()
        {
            if (metrics != null)
                metrics.Clear();
        }

        public void Remove(string name)
        {
            if(metrics != null && metrics.ContainsKey(name))
                metrics.Remove(name);
        }

        /// <summary>
        /// Keeps only the metrics whose names appear in names and removes every other one. For
        /// example, {a, b, c} masked with [a] loses b and c, and each removed name is logged.
        /// </summary>
        public void Mask(List<string> names)
        {
            // We need a copy of the metrics names, otherwise we can't modify them in place.
            List<string> exiled = new List<string>();
            foreach(KeyValuePair<string, float> pair in metrics)
                exiled.Add(pair.Key);

            // Remove everything we need to keep.
            exiled.RemoveAll(m => { return names.Contains(m); });
            // Remaining is everything we haven't seen in names.
            if (exiled.Count > 0)
            {
                Debug.Log("Remove");
                exiled.ForEach((m) => { metrics.Remove(m); Debug.Log(m); });
            }
        }

        /// <summary>
        /// Logs all pairs on one line, for example "Dump: a : 1, b : 2".
        /// </summary>
        public void Dump()
        {
            List<string> dump = new List<string>();
            foreach(KeyValuePair<string, float> metric in metrics)
                dump.Add(string.Format("{0} : {1}", metric.Key, metric.Value));
            Debug.Log(string.Format("Dump: {0}", string.Join(", ", dump.ToArray())));
        }
        #endregion
    }

    /// <summary>
    /// Integer counterpart of MetricFloat with the same change messages; the int values are widened
    /// to float when passed to the message.
    /// </summary>
    [System.Serializable]
    public class MetricInt
    {
        #region Vars
        // A dictionary of source names and values.
        public Dictionary<string, int> metrics;
        #endregion

        #region Constructors
        public MetricInt()
        {
            metrics = new Dictionary<string, int>();
        }

        /// <summary>
        /// Same parsing as MetricFloat, but each primitive is read with AsInt.
        /// </summary>
        public MetricInt(JsonElement jsonElement)
        {
            metrics = new Dictionary<string, int>();
            if (jsonElement.IsJsonNull)
                return;

            JsonObject jsonObject = jsonElement.AsJsonObject();
            foreach(KeyValuePair<string, JsonElement> element in jsonObject)
            {
                if (element.Value.IsJsonPrimitive)
                    metrics.Add(element.Key, element.Value.AsInt());
            }
        }
        #endregion

        #region Conversion methods
        public JsonElement ToJson()
        {
            return Json.ElementFromObject(metrics);
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Add a metric value for source.
        /// </summary>
        /// <param name="metricName">Where the value came from.</param>
        /// <param name="metricValue">The value to add.</param>
        /// <returns>The new value for source.</returns>
        public float Add(string metricName, int metricValue)
        {
            // Returns float even though values are stored as int; the rules for missing keys and
            // for messages match MetricFloat.Add.
            if (metrics == null || !metrics.ContainsKey(metricName))
                return Set(metricName, metricValue);

            int metricLastValue = metrics[metricName];
            metrics[metricName] += metricValue;
            MessageProfileMetricChanged.Send(metricName, metrics[metricName], metricLastValue);
            return metrics[metricName];
        }

        public int Set(string metricName, int metricValue)
        {
            if (metrics == null)
                metrics = new Dictionary<string, int>();

            int metricLastValue = 0;
            if (metrics.ContainsKey(metricName))
            {
                metricLastValue = metrics[metricName];
                metrics[metricName] = metricValue;
            }
            else
                metrics.Add(metricName, metricValue);
            MessageProfileMetricChanged.Send(metricName, metricValue, metricLastValue);
            return metricValue;
        }

        public int SetMaximum(string metricName, int metricValue)
        {
            if (metrics == null || !metrics.ContainsKey(metricName))
                return Set(metricName, metricValue);

            int metricLastValue = metrics[metricName];
            metrics[metricName] = Mathf.Max(metrics[metricName], metricValue);
            if(metricLastValue != metrics[metricName])
                MessageProfileMetricChanged.Send(metricName, metrics[metricName], metricLastValue);
            return metrics[metricName];
        }

        public int SetMinimum(string metricName, int metricValue)
        {
            if (metrics == null || !metrics.ContainsKey(metricName))
                return Set(metricName, metricValue);

            int metricLastValue = metrics[metricName];
            metrics[metricName] = Mathf.Min(metrics[metricName], metricValue);
            if (metricLastValue != metrics[metricName])
                MessageProfileMetricChanged.Send(metricName, metrics[metricName], metricLastValue);
            return metrics[metricName];
        }

        /// <summary>
        /// Gets a value or the default if it's not in the dictionary.
        /// </summary>
        public int Get(string metricName, int defaultValue)
        {
            if (metrics == null || !metrics.ContainsKey(metricName))
                return defaultValue;

            return metrics[metricName];
        }

        /// <summary>
        /// Gets a value or 0 if it's not in the dictionary.
        /// </summary>
        public int Get(string metricName)
        {
            return Get(metricName, 0);
        }

        /// <summary>
        /// Does just what it says on the tin.
        /// </summary>
        public void Clear()
        {
            // Unlike MetricFloat.Clear, this creates the dictionary when it is null, so metrics is
            // never null afterwards.
            if (metrics == null)
                metrics = new Dictionary<string, int>();

            metrics.Clear();
        }

        public void Dump()
        {
            List<string> dump = new List<string>();
            foreach(KeyValuePair<string, int> metric in metrics)
                dump.Add(string.Format("{0} : {1}", metric.Key, metric.Value));
            Debug.Log(string.Format("Dump: {0}", string.Join(", ", dump.ToArray())));
        }
        #endregion
    }

	#region Vars
	/// <summary>
	/// Shared empty defaults handed to JsonObject.Get by the list loaders below.
	/// </summary>
	public static int[] EmptyIntData = new int[0];
	public static float[] EmptyFloatData = new float[0];
	public static string[] EmptyStringData = new string[0];
	public static bool[] EmptyBoolData = new bool[0];
	#endregion

	#region Load methods (from JSON)
	/// <summary>
	/// The result is copied into a new List, so a caller that adds to it never alters the shared
	/// empty default array.
	/// </summary>
	public static List<int> LoadIntData( JsonObject jsonObject, string dataName )
	{
		return new List< int >( jsonObject.Get( dataName, EmptyIntData ) );
	}

	public static List<float> LoadFloatData( JsonObject jsonObject, string dataName )
	{
		return new List< float >( jsonObject.Get( dataName, EmptyFloatData ) );
	}

	public static List<string> LoadStringData( JsonObject jsonObject, string dataName )
	{
		return new List< string >( jsonObject.Get( dataName, EmptyStringData ) );
	}

	public static List<bool> LoadBoolData( JsonObject jsonObject, string dataName )
	{
		return new List< bool >( jsonObject.Get( dataName, EmptyBoolData ) );
	}

	/// <summary>
	/// Single-value loaders fall back to 0, 0.0, "" or false when Get returns its default.
	/// </summary>
	public static int LoadInt( JsonObject jsonObject, string dataName )
	{
		return jsonObject.Get( dataName, 0 );
	}

	public static float LoadFloat( JsonObject jsonObject, string dataName )
	{
		return jsonObject.Get( dataName, 0.0f );
	}

	public static string LoadString( JsonObject jsonObject, string dataName )
	{
		return jsonObject.Get( dataName, "" );
	}

	public static bool LoadBool( JsonObject jsonObject, string dataName )
	{
		return jsonObject.Get( dataName, false );
	}
	#endregion

	#region Save methods (to JSON)
	/// <summary>
	/// These overloads wrap values and lists as JSON primitives or arrays, for use by subclass
	/// ToJsonObject implementations.
	/// </summary>
	public static JsonElement SaveData( int data )
	{
		return new JsonPrimitive( data );
	}

	public static JsonElement SaveData( string data )
	{
		return new JsonPrimitive( data );
	}

	public static JsonElement SaveData( float data )
	{
		return new JsonPrimitive( data );
	}

	public static JsonElement SaveData( bool data )
	{
		return new JsonPrimitive( data );
	}

	public static JsonElement SaveData( List<int> data )
	{
		return new JsonArray(data);
	}

	public static JsonElement SaveData( List<string> data )
	{
		return new JsonArray(data);
	}

	public static JsonElement SaveData( List<float> data )
	{
		return new JsonArray(data);
	}

	public static JsonElement SaveData( List<bool> data )
	{
		return new JsonArray(data);
	}
	#endregion

	#region Shared data methods
	/// <summary>
	/// BinaryWriter writes each int as 4 little-endian bytes, so three ints become 12 bytes and 16
	/// Base64 characters.
	/// </summary>
	public static string ToBase64String( List<int> data )
	{
		byte [] byteData = null;

		using( MemoryStream memoryStream = new MemoryStream() )
		{
			using( BinaryWriter writer = new BinaryWriter( memoryStream ) )
			{
				for( int index = 0; index < data.Count; index++ )
				{
					writer.Write( data[index] );
				}

				byteData = memoryStream.ToArray();
			}
		}
		
		return System.Convert.ToBase64String( byteData );
	}

	public static List<int> LoadIntData( string base64String )
	{
		int [] data 		= null;
		byte [] byteData 	= null;

		byteData = System.Convert.FromBase64String( base64String );
		
		// The count is the byte length divided by 4, so any trailing bytes beyond a multiple of 4
		// are ignored; for example, 13 bytes give 3 ints.
		data = new int[ byteData.Length / 4 ];

		using( MemoryStream memoryStream = new MemoryStream( byteData ) )
		{
			using( BinaryReader reader = new BinaryReader( memoryStream ) )
			{
				for(int index = 0; index < data.Length; index++)
				{
					data[index] = reader.ReadInt32();
				}
			}
		}

		return new List<int>( data );
	}
	#endregion

	#region JSON methods
	/// <summary>
	/// Called on every new, loaded or deleted profile before its data is read; overrides should
	/// keep setting index.
	/// </summary>
	public virtual void Initialize ( int index ) 
	{
		this.index = index;
	}

	/// <summary>
	/// The base reads nothing; subclasses fill their fields from the parsed profile object here.
	/// </summary>
	public virtual void FromJsonObject(JsonObject obj)
	{
	}

	/// <summary>
	/// The base writes an empty object; SaveProfile skips saving when an override returns null.
	/// </summary>
	public virtual JsonObject ToJsonObject()
	{
		return new JsonObject ();
	}
	#endregion
}

/// <summary>
/// A simple profile controller framework.
/// </summary>
/// <typeparam name="T">A subclass of ProfileData that you create.</typeparam>
public class ProfileController<P, T> : GlobalObject<P> where P : ProfileController<P, T>
														where T : ProfileData, new()
{
	#region Vars
    /// <summary>
    /// Your array of profile structures.
    /// </summary>
	public static T [] profiles;
	#endregion

	#region Inspector variables
	/// <summary>
	/// Fixes the size of the profiles cache when it is first allocated, and valid indices run from
	/// 0 to maxProfiles - 1.
	/// </summary>
	public int maxProfiles = 4;
	public bool autoCreateProfiles = true;
	public bool debugOnly = true;
    /// <summary>
    /// Format for the PlayerPrefs key; with this default, index 3 gives "Profile03".
    /// </summary>
    public string baseProfileName = "Profile{0:00}";
	/// <summary>
	/// Appended to the JSON before hashing, so changing it makes every profile saved earlier fail
	/// the check in LoadProfile.
	/// </summary>
	public string salt = "Add salt in your overloaded class";
    #endregion

    #region Static methods
    /// <summary>
    /// Gets and sets the current profile index.
    /// </summary>
    public static int CurrentProfileIndex
    {
        // Returns -1 when no profile is current; unlike CurrentProfile, it does not auto-create
        // one.
        get
        {
            return GlobalObject<P>.Instance.currentProfile == null ? -1 : GlobalObject<P>.Instance.currentProfile.index;
        }
        // An index outside 0 to maxProfiles - 1 makes GetProfile return null, which leaves the
        // current profile unchanged. Unlike the CurrentProfile setter, the previous profile is not
        // saved.
        set
        {
            T profile = GetProfile(value, true);
            if (profile != null)
                GlobalObject<P>.Instance.currentProfile = profile;
        }
    }

    /// <summary>
    /// Checks only the field, so it never triggers the auto-creation that reading CurrentProfile
    /// can cause.
    /// </summary>
    public static bool HasCurrentProfile
    {
        get
        {
            return GlobalObject<P>.Instance != null && GlobalObject<P>.Instance.currentProfile != null;
        }
    }

    private T currentProfile;
	public static T CurrentProfile
	{
		// When no profile is current, profile 0 is loaded or created, but only if
		// autoCreateProfiles is on and either debugOnly is off or this is a debug build.
		get
		{
            if(GlobalObject<P>.Instance.currentProfile == null && GlobalObject<P>.Instance.autoCreateProfiles)
            {
                if (!GlobalObject<P>.Instance.debugOnly || Debug.isDebugBuild)
                    GlobalObject<P>.Instance.currentProfile = GetProfile(0, true);   
            }
        
			return GlobalObject<P>.Instance.currentProfile;
		}
		// Saves the outgoing profile first. Reading CurrentProfile here can itself create profile
		// 0 and save it before the new value is stored.
		protected set
		{
			if(CurrentProfile != null)
				SaveCurrentProfile();

			GlobalObject<P>.Instance.currentProfile = value;
		}
	}

    public static string ProfileName(int index)
    {
        return string.Format(GlobalObject<P>.Instance.baseProfileName, index);
    }

	public static T GetProfile(int profileIndex, bool createIfMissing = false)
	{
		// The cache is only read for indices within it; other indices fall through to the range
		// check in LoadProfile.
		if(profiles != null && profileIndex >= 0 && profileIndex < profiles.Length && profiles[profileIndex] != null)
		{
			return profiles[profileIndex];
		}

		// A stored profile that fails the hash check or does not parse also loads as null, so with
		// createIfMissing a fresh profile is created and saved over its key.
		T profile = LoadProfile(profileIndex);
		if(createIfMissing && profile == null)
		{
			return CreateProfile(profileIndex);
		}

		return profile;
	}

	public static void Add(int profileIndex, T profile)
	{
		// The cache is allocated on the first Add, and an index outside its length throws;
		// CreateProfile and LoadProfile check the range before calling this.
		if(profiles == null)
		{
			profiles = new T[GlobalObject<P>.Instance.maxProfiles];
		}

		if(profiles[profileIndex] != null)
		{
			profiles[profileIndex] = profile;
		}
		else
		{
			profiles[profileIndex] = profile;
		}
	}

	public static T CreateProfile(int profileIndex)
	{
		// Returns null for an out-of-range index without logging, whereas LoadProfile logs a
		// warning for the same case.
		if(profileIndex >= GlobalObject<P>.Instance.maxProfiles || profileIndex < 0)
		{
			return null;
		}

		Debug.Log("Creating profile " + profileIndex + " ...");

		T profile = new T();
		profile.Initialize(profileIndex);

		// Saving right away means the key exists in PlayerPrefs, so later lookups load this
		// profile instead of creating it again.
		SaveProfile(profile);

		Add(profileIndex, profile);

		return profile;
	}

    public static T LoadProfile(int profileIndex)
    {
        // Returns null for an out-of-range index, a missing key, a hash mismatch or JSON that is
        // not an object; only a successful load is cached.
        if (profileIndex >= GlobalObject<P>.Instance.maxProfiles || profileIndex < 0)
        {
            Debug.LogWarning("Profile Index out of range, " + profileIndex + ".");
            return null;
        }

        if (!PlayerPrefs.HasKey(ProfileName(profileIndex)))
            return null;
        Debug.Log("Loading profile " + profileIndex + " (" + ProfileName(profileIndex) + ")...");
        string profileData = PlayerPrefs.GetString(ProfileName(profileIndex));

        // The stored string is "HASH.json". The hash is hex and contains no dots, and SaveProfile
        // escapes every dot in the JSON, so a valid entry splits into exactly two parts.
        string[] components = profileData.Split('.');

        // The hash is recomputed over the still-escaped JSON plus salt, matching what SaveProfile
        // hashed.
        if (components.Length != 2 || !(components[0].Equals(CalculateMD5Hash(components[1], GlobalObject<P>.Instance.salt))))
        {
            Debug.LogWarning("Profile [" + ProfileName(profileIndex) + "] has been tampered with, not going to load.");
            return null;
        }

        // Replace the fulstops we took out.
        profileData = components[1].Replace("&fullstop;", ".");

        // Parsing happens only after the escaped dots are restored, so numbers such as 1.5 read
        // back correctly.
        JsonElement jsonElement = Json.DeserializeToElement(profileData);
        JsonObject jsonObject = null;

        if (jsonElement.IsJsonObject)
        {
            jsonObject = jsonElement.AsJsonObject();
        }
        else
        {
            Debug.LogWarning("Profile " + profileIndex + " is not a json object: " + profileData);
            return null;
        }

        T profile = new T();
        // The index is set before FromJsonObject runs, so subclass parsing can rely on it.
        profile.Initialize(profileIndex);
        profile.FromJsonObject(jsonObject);

        Add(profileIndex, profile);
        return profile;
    }

    public static T DeleteProfile(T profileData)
    {
        if (profileData == null)
        {
            Debug.Log("No profile to delete. Returning.");
            return profileData;
        }
        // The profile's own index picks which key and cache slot are cleared.
        int profileIndex = profileData.index;
        PlayerPrefs.DeleteKey(ProfileName(profileIndex));
        // The object is reinitialised with the same index, and the same object is returned to the
        // caller.
        profileData.Initialize(profileIndex);
        Debug.Log("Profile deleted. Returning.");
        // Emptying the cache slot makes the next GetProfile for this index find no key, so it
        // returns null or creates a fresh profile.
        profiles[profileIndex] = null;
        // A deleted current profile is current no more, so nothing saves its key again.
        if (GlobalObject<P>.Instance.currentProfile == profileData)
            GlobalObject<P>.Instance.currentProfile = null;
        return profileData;
    }

    /// <summary>
    /// A null profile or a null JSON object is logged and nothing is written.
    /// </summary>
    public static void SaveProfile(T profileData)
    {
        if (profileData == null)
        {
            Debug.LogWarning("Profile data is null");
            return;
        }

        JsonObject obj = profileData.ToJsonObject();
        if (obj == null)
        {
            Debug.LogWarning("JSON is invalid");
            return;
        }

        string jsonString = obj.ToString();
        // Dots are escaped so they cannot break the hash/JSON split in LoadProfile; for example,
        // {"x":1.5} is stored as {"x":1&fullstop;5}.
        jsonString = jsonString.Replace(".", "&fullstop;");

        // The hash covers the escaped JSON with the salt appended, and it is joined to that JSON
        // by the only unescaped dot.
        string saveString = CalculateMD5Hash(jsonString, GlobalObject<P>.Instance.salt) + "." + jsonString;

        PlayerPrefs.SetString(ProfileName(profileData.index), saveString);
    }

    public static void SaveCurrentProfile()
    {
        if (HasCurrentProfile)
        {
            SaveProfile(CurrentProfile);
        }
    }
    #endregion

    #region Class methods
    public static string CalculateMD5Hash(string input, string salt = "")
    {
        MD5 md5 = System.Security.Cryptography.MD5.Create();
        // Encoding.ASCII turns any non-ASCII character into '?' before hashing.
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input + salt);
        byte[] hash = md5.ComputeHash(inputBytes);
        StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            // "X2" gives two uppercase hex digits per byte (10 becomes "0A"), so the 16-byte MD5
            // becomes 32 characters.
            sb.Append(hash[i].ToString("X2"));
        }
        return sb.ToString();
    }
    #endregion

    #region MonoBehaviour
    void OnEnable()
    {

    }

    /// <summary>
    /// Saves the current profile whenever this component is disabled, which also happens before it
    /// is destroyed.
    /// </summary>
    void OnDisable()
    {
        SaveCurrentProfile();
    }
    #endregion
}
