/*
 * Keeps one UIPanel visible at a time. It starts with the offline-profile panel, and SwitchToPanel
 * swaps to the panel on the given object. MainMenu assigns CurrentProfileWidget.
 */
using UnityEngine;

public class ProfileManagement: MonoBehaviour
{
    [SerializeField] private UIPanel createOfflineProfilePanel;

    private UIPanel currentPanel;

    public ProfileWidget CurrentProfileWidget { get; set; }

    public void Start() 
    {
        currentPanel = createOfflineProfilePanel;
    }

    public void SwitchToPanel(GameObject newPanelObject)
    {
        UIPanel targetPanel = newPanelObject.GetComponent<UIPanel>();

        // Asking for the panel already shown changes nothing.
        if (targetPanel != currentPanel)
        {
            currentPanel.gameObject.SetActive(false);
            targetPanel.gameObject.SetActive(true);
            currentPanel = targetPanel;
        }
    }
}
