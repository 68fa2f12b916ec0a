/*
 * Exposes the bundle version and build date stored in a ScriptableObject asset that is loaded from
 * Resources under the name "versionInfo". The asset is loaded lazily on first access. While it
 * cannot be found, _instance stays null, so every later access tries the load again. The static
 * string getters return an empty string in that case, and the obsolete methods simply forward to
 * them.
 */
using System;
using UnityEngine;

public class VersionInfo : ScriptableObject
{
	public const string assetPath = "Assets/Resources/versionInfo.asset";

    private static VersionInfo _instance;
	public string bundleVersion = "0.0.0";
	public string buildDate = string.Empty;

	public static VersionInfo Instance
	{
		get 
		{
			if (_instance == null)
            {
                _instance = (VersionInfo)Resources.Load("versionInfo");
            }

            return _instance;
		}
	}

	public static string BuildDate
	{
		get 
		{
			// Reading Instance first performs the load, which is why _instance can be read
			// directly afterwards.
			return (Instance == null) ? string.Empty : _instance.buildDate;
		}
	}
	public static string BundleVersion
	{
		get 
		{
			return (Instance == null) ? string.Empty : _instance.bundleVersion;
		}
	}

    [Obsolete ("Depricated, use VersionInfo.BuildDate instead")]
	public static string GetRevisionNumber()
	{
		return BuildDate;
	}
    [Obsolete ("Depricated, use VersionInfo.BundleVersion instead")]
	public static string GetVersionNumber()
	{
		return BundleVersion;
	}

    [Obsolete ("Depricated, use VersionInfo.BundleVersion instead")]
	public static string GetVersionFull()
	{
		return BundleVersion;
	}
}
