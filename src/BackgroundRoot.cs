using UnityEngine;

/// <summary>
/// Has no behaviour of its own; it may serve only to mark an object.
/// </summary>
public class BackgroundRoot : MonoBehaviour {
    // Use this for initialization
    void Start()
    {
    }
    
    // Update is called once per frame
    void Update() 
    {

    }
}
