/*
 * Sets the sibling Text to "Level" followed by the loaded scene's name whenever enabled.
 */
using UnityEngine;
using UnityEngine.UI;


public class LevelLabel : MonoBehaviour
{
	#region Private Variables
	private Text label;
	#endregion
	
	#region Messages
	void OnEnable()
	{
		label = GetComponent<Text>();
		label.text = string.Format( "Level {0}", Application.loadedLevelName );
	}
	#endregion
}
