/*
 * Shows the assigned how-to-play panel by activating its GameObject.
 */
using UnityEngine;

public class InGamePause : MonoBehaviour {

    [SerializeField]
    private UIPanel howToPlay;

    public void ShowHowToPlay()
    {
        howToPlay.gameObject.SetActive(true);
    }
	
}
