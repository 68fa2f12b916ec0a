// Stand-in for the social network SDK (FB): no network here, so sign-in answers as a user who cancels.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FBResult
{
	public string Error { get; private set; }
	public string Text { get; private set; }

	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}
}

public static class FB
{
	static bool _initialized;

	// Links shared through Feed, in order.
	public static readonly List<string> Posted = new List<string>();

	static FB()
	{
		Engine.Resetting += () =>
		{
			_initialized = false;
			Posted.Clear();
		};
	}

	public static void Init(Action onInitComplete)
	{
		_initialized = true;
		if (onInitComplete != null)
			onInitComplete();
	}

	public static void Login(string scope, Action<FBResult> callback)
	{
		FBResult result = _initialized
			? new FBResult("{\"is_logged_in\":false,\"cancelled\":true}", "Login cancelled")
			: new FBResult("", "FB.Login called before FB.Init");
		if (callback != null)
			callback(result);
	}

	public static void Feed(string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "")
	{
		// Nobody is ever signed in, so nothing would be posted; the request is still kept.
		Posted.Add(link);
	}
}
