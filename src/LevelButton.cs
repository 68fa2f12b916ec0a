using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// A level on the level select map. While the component is enabled a click starts its level
/// through the main menu; disabling it makes the button non-interactive.
/// </summary>
public class LevelButton : MonoBehaviour, IPointerClickHandler
{
    [HideInInspector]
    public string level;

    [SerializeField]
    private Text label;

    public RectTransform rectTransform
    {
        get { return GetComponent<RectTransform>(); }
    }

    void Start()
    {
        // Levels are numbered from one on the map.
        if (label != null)
        {
            label.text = (LevelManager.GetLevelIndex(level) + 1).ToString();
        }
    }

    void OnEnable()
    {
        SetInteractable(true);
    }

    void OnDisable()
    {
        SetInteractable(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The event system may still reach a disabled button, so the check is made here too.
        if (!enabled || string.IsNullOrEmpty(level) || MainMenu.Instance == null)
        {
            return;
        }

        MainMenu.Instance.GoToLevel(level);
    }

    private void SetInteractable(bool interactable)
    {
        Selectable selectable = GetComponent<Selectable>();
        if (selectable != null)
        {
            selectable.interactable = interactable;
        }
    }
}
