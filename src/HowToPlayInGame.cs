/*
 * Hides this screen by deactivating its own GameObject.
 */
using UnityEngine;

public class HowToPlayInGame : MonoBehaviour
{
    public void HideScreen()
    {
        this.gameObject.SetActive(false);
    }
}
