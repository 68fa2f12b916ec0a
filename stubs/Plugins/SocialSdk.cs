// Stand-in for the social network SDK (FB): no network here; sign-in succeeds as a local stand-in's does,
// and a share is kept, not sent.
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

	// Set only by a test's own call: sign-in then answers as a user who cancels.
	public static bool CancelLogin;

	static FB()
	{
		Engine.Resetting += () =>
		{
			_initialized = false;
			CancelLogin = false;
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
		FBResult result = !_initialized ? new FBResult("", "FB.Login called before FB.Init")
			: CancelLogin ? new FBResult("{\"is_logged_in\":false,\"cancelled\":true}", "Login cancelled")
			: new FBResult("{\"is_logged_in\":true}", null);
		if (callback != null)
			callback(result);
	}

	public static void Feed(string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "")
	{
		Posted.Add(link);
	}
}
