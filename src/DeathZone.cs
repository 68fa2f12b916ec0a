/*
 * Reloads the current scene when a Player-tagged collider enters this 2D trigger, and calls Reset
 * on the PositionReset of Item-tagged ones.
 */
using UnityEngine;

public class DeathZone : MonoBehaviour {

    void OnTriggerEnter2D(Collider2D other)
    {
		switch(other.gameObject.tag){
		case "Player":
			Restart();
			break;
		case "Item":
			other.GetComponent<PositionReset>().Reset();
			break;
		}

    }

    private void Restart()
    {
        Application.LoadLevel(Application.loadedLevelName);
    }
}
