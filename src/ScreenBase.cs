using UnityEngine;

/// <summary>
/// Holds the Animator used by a screen; it has no behaviour of its own.
/// </summary>
public class ScreenBase : MonoBehaviour
{

    #region Vars

    public Animator animator;

    #endregion

    #region Monobehaviour Methods
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    #endregion



}
