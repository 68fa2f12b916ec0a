/*
 * Marks an exit that matches the scene object named after charType; if no such object exists, the
 * exit is disabled and sends any player to scene 0. It also handles R to reload the scene and
 * Escape to leave.
 */
using UnityEngine;

public class Restarter : MonoBehaviour 
{

    public Transform character;
    public bool inPosition;

    private TextMesh textBox;
    private Transform displayBox;

    public CharacterType charType;

    void Awake () 
    {
        SetCharExitName();
    }

    private void SetCharExitName()
    {
        textBox = GetComponentInChildren<TextMesh>();

    
        // GetComponentsInChildren includes this object's own transform; the last child named
        // "displayBox" wins.
        Transform[] charChildern = GetComponentsInChildren<Transform>();
        
        foreach(Transform child in charChildern) {
            if (child.gameObject.name == "displayBox") {
                displayBox = child;
            }

        }


        if (GameObject.Find(charType.ToString()) != null) {
            character = GameObject.Find(charType.ToString()).transform;
        }

        if (character != null) {
            GetComponent<Collider2D>().enabled = true;
        
            if(displayBox != null) {
                // Background sized to the text's rendered bounds plus a 0.1 margin on each axis.
                displayBox.transform.localScale = textBox.GetComponent<Renderer>().bounds.size + Vector3.one * 0.1f;
            }

            if (textBox != null) {
                textBox.text = "EXIT\n" + charType.ToString().ToUpper();
            }
        }
        else {
            charType = CharacterType.Unknown;
            character = null;
            GetComponent<Collider2D>().enabled = false;

            if (displayBox != null) {
                displayBox.localScale = Vector3.one * 0.01f;
            }

            if (textBox != null) {
                textBox.text = "EXIT\n DISABLED";
            }
        }
    }

    void OnTriggerEnter2D (Collider2D other) 
    {
        if (other.tag == "Player") {

            // Only the matching character counts; the parent GroupRestarter then rechecks whether
            // every exit is occupied.
            if (character != null && other.name == character.name) {
                inPosition = true;
                transform.parent.GetComponent<GroupRestarter>().CheckRestarters();
            }

            else if (character == null) {
                ReturnToMain();
            }
        }


        // Items entering a disabled exit are sent back to their spawn point.
        if (other.CompareTag("Item") && character == null) {
            other.GetComponent<PositionReset>().Reset();
        }

    }


    void OnTriggerExit2D (Collider2D other) 
    {
        if (other.tag == "Player" && character != null && other.name == character.name) {
            inPosition = false;
        }
    }


    void Restart () {
        // Reloads the currently loaded scene by name.
        Application.LoadLevel(Application.loadedLevelName);
    }


    void Update() {
        if (Input.GetKeyUp (KeyCode.R)) {
            Restart();
        }
        if (Input.GetKeyUp (KeyCode.Escape))
        {
            ReturnToMain();
        }


    }

    void ReturnToMain()
    {
        // Scene index 0 in the build list.
        Application.LoadLevel (0);
    }

}
