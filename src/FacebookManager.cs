/*
 * Wraps the FB SDK in a singleton that tracks a three-step status and offers coroutines for
 * logging in and posting to the feed. Feed runs Login when status is not yet LoggedIn, and Login
 * first runs Initialize when status is Uninitialized, so one Feed call can walk the whole chain.
 * Each step waits frame by frame for its SDK callback and gives up after timeoutDelay seconds of
 * game time, leaving status unchanged. Callers must run these methods as coroutines, because
 * nothing happens until they are iterated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FacebookManager : Singleton<FacebookManager>
{
	/// <summary>
	/// Declaration order matters: Feed compares with &lt;=, so both Uninitialized and Initialized
	/// count as not logged in.
	/// </summary>
	public enum FacebookStatus
	{
		Uninitialized,
		Initialized,
		LoggedIn
	}
	
	public const string Link = "http://www.game-site.example/game/";
	public const string LinkName = "Jungle Beat";
	public const string LinkCaption = "Jungle Beat";
	public const string LinkDescription = "Check out this cool game I have been playing!";
	public const string PictureURL = "";

	private FacebookStatus status = FacebookStatus.Uninitialized;
	
	/// <summary>
	/// Seconds of Time.time that Initialize and Login each wait for their SDK callback.
	/// </summary>
	private const float timeoutDelay = 10.0f;
	
	public static FacebookStatus Status {
		get {
			return Instance.status;
		}
	}
	
	private IEnumerator Initialize() {
		Debug.Log ("FacebookManager::Initialize()");
		
		float timeoutTime = Time.time + timeoutDelay;
		
		FB.Init (InitCompleteDelegate);
		// InitCompleteDelegate moves status to Initialized; until then this loop yields once per
		// frame.
		while (Instance.status == FacebookStatus.Uninitialized) {
			// If we've exceeded the timeout mark, set to unavailable and break out.
			if (Time.time > timeoutTime) {
				Instance.status = FacebookStatus.Uninitialized;
				Debug.LogWarning ("Failed To Initialize");
				break;
			}
			
			yield return null;
		}
	}
	
	public static IEnumerator Login() {
		Debug.Log ("FacebookManager::Login()");
		
		if (Instance.status == FacebookStatus.Uninitialized) {
			yield return Instance.StartCoroutine(Instance.Initialize());
		}
		
		// Reached after a failed or timed-out init, in which case login is skipped and status
		// stays Uninitialized.
		if (Instance.status != FacebookStatus.Initialized){
			yield break;
		}

		float timeoutTime = Time.time + timeoutDelay;
		
		FBResult loginResult = null;
		// The callback only stores the result, and the loop below polls for it so the coroutine
		// can time out.
		FB.Login("", delegate(FBResult r) {
			loginResult = r;
		});

		while(loginResult == null && Time.time <= timeoutTime) { yield return null; }

		if (loginResult != null && string.IsNullOrEmpty(loginResult.Error)){
			Debug.Log ("LoginResult: " + loginResult.Text.ToString());
			// Success needs the lowercased response text to lack the cancelled flag and to hold a
			// true is_logged_in flag; otherwise status stays Initialized and nothing is logged.
			if (!loginResult.Text.ToLower().Contains("{\"cancelled\":true}") &&
				loginResult.Text.ToLower().Contains("\"is_logged_in\":true")){
				Debug.Log ("Sucessfully logged into facebook");
				Instance.status = FacebookStatus.LoggedIn;
			}
		}
		else{
			Debug.Log ("There was a problem logging in");
		}
	}
	
	/// <summary>
	/// Changes only the local status, so the next Login runs Initialize again.
	/// </summary>
	public static void Logout() {
		if (Instance.status == FacebookStatus.LoggedIn) {
			// set to unavailable
			Instance.status = FacebookStatus.Uninitialized;
		}
	}

	public static IEnumerator Feed(string link, string linkName, string linkCaption, string linkDescription, string picture, System.Action callBack) {
		if (Instance.status <= FacebookStatus.Initialized){
			yield return Instance.StartCoroutine(Login());
		}

		if (Instance.status == FacebookStatus.LoggedIn){
			FB.Feed(
				link: link,
				linkName: linkName,
				linkCaption: linkCaption,
				linkDescription: linkDescription,
				picture: picture
				);
		}
		else{
			Debug.LogWarning ("Attempted a feed but couldn't log in");
		}

		// Runs whether or not the post was attempted.
		callBack();

		yield break;
	}
	
	private void InitCompleteDelegate() {
		Instance.status = FacebookStatus.Initialized;
		
		Debug.Log ("Initializing facebook completed");
	}
	
	private void LoginCompleteDelegate(FBResult result) {
		Instance.status = FacebookStatus.LoggedIn;

		Debug.Log ("Logging in facebook completed");
	}
}
