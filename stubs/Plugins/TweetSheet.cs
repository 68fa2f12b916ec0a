// Stand-in for the native tweet sheet: no account is set up on this machine, so it answers "No Service".
using System.Collections.Generic;
using UnityEngine;

public static class TweetSheet
{
	// Messages the game asked to tweet, in order.
	public static readonly List<string> Requested = new List<string>();

	static TweetSheet()
	{
		Engine.Resetting += () => Requested.Clear();
	}

	public static string Show(string message)
	{
		Requested.Add(message);
		return "No Service";
	}
}
