// Stand-in for the engine's Social API: a plain local platform that records achievement reports.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	/// <summary>
	/// Unity's ILocalUser also carries profile members, friends and more; this stub keeps only
	/// authentication.
	/// </summary>
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	/// <summary>
	/// Unity's IAchievement also has completed, hidden, lastReportedDate and ReportProgress, which
	/// this stub lacks.
	/// </summary>
	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }

			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				if (callback != null)
					callback(true);
			}
		}

		class Achievement : IAchievement
		{
			public string id { get; set; }
			public double percentCompleted { get; set; }
		}

		static readonly LocalUser user = new LocalUser();
		static readonly List<Achievement> reported = new List<Achievement>();

		static Social()
		{
			Engine.Resetting += reported.Clear;
		}

		public static ILocalUser localUser { get { return user; } }

		// Keeps the last reported progress (a percentage) per id; refused until the user is authenticated.
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool ok = user.authenticated && !string.IsNullOrEmpty(achievementID);
			if (ok)
			{
				Achievement a = reported.Find(r => r.id == achievementID);
				if (a == null)
				{
					a = new Achievement { id = achievementID };
					reported.Add(a);
				}
				a.percentCompleted = progress;
			}
			if (callback != null)
				callback(ok);
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			var list = new IAchievement[reported.Count];
			for (int i = 0; i < list.Length; i++)
				list[i] = new Achievement { id = reported[i].id, percentCompleted = reported[i].percentCompleted };
			if (callback != null)
				callback(list);
		}
	}
}
