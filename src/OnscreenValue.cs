/*
 * The static Text property gets and sets the GUIText of the most recently awakened instance, so an
 * instance must have run Awake before Text is used.
 */
using UnityEngine;


[RequireComponent(typeof(GUIText))]
public class OnscreenValue : MonoBehaviour {

    private GUIText _guiText;
    
	public static OnscreenValue Instance { get; private set; }
	
    public static string Text
    {
        get
        {
            return Instance._guiText.text;
        }
        set
        {
            Instance._guiText.text = value;
        }
    }

    // Use this for initialization
    void Awake () {
        _guiText = GetComponent<GUIText>();
		Instance = this;
    }
	
}
