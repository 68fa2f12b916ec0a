/*
 * Sends a tutorial action message with the Nothing close action when the component starts.
 */
using UnityEngine;


public class DisableTutorials : MonoBehaviour {
	// Use this for initialization
	void Start () { DisableTuts (); } 
	void Update () {  }

	void Enabled(){ DisableTuts (); }
	public void DisableTuts(){ MessageTutorialAction.Send(TutorialInfo.CloseAction.Nothing); }	
}
