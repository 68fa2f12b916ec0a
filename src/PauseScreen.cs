/*
 * Shows and hides a single how-to-play panel by switching its GameObject's active state.
 */
using UnityEngine;

public class PauseScreen : MonoBehaviour
{
    public RectTransform howToPlayPanel;
    public void start() {
        howToPlayPanel.gameObject.SetActive(false);
    }

    public void HideHowToPlay(){
        howToPlayPanel.gameObject.SetActive(false);
    }

    public void ShowHowToPlay()
    {
        howToPlayPanel.gameObject.SetActive(true);
    }

}
