using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One profile slot on the profile select screen. A filled slot shows its profile's name in the
/// slot colour and offers deletion; an empty slot shows only its add button.
/// </summary>
public class ProfileWidget : MonoBehaviour
{
    [SerializeField]
    private Text usernameLabel;

    [SerializeField]
    private Graphic background;

    [SerializeField]
    private GameObject filledContent;

    [SerializeField]
    private GameObject emptyContent;

    [HideInInspector]
    public Color profileColor = Color.white;

    [HideInInspector]
    public ProfileSelectScreen screen;

    public int ProfileNumber { get; set; }

    private Profile profileReference;
    public Profile ProfileReference
    {
        get { return profileReference; }
        set
        {
            profileReference = value;
            Refresh();
        }
    }

    public RectTransform rectTransform
    {
        get { return GetComponent<RectTransform>(); }
    }

    /// <summary>
    /// Shows the slot again when it comes back on screen, since its profile may have been created
    /// or renamed meanwhile.
    /// </summary>
    void OnEnable()
    {
        Refresh();
    }

    /// <summary>
    /// Wired to the slot's delete button; the screen asks for confirmation before deleting.
    /// </summary>
    public void DeleteClicked()
    {
        if (screen != null && profileReference != null)
        {
            screen.DeleteProfileClicked(this);
        }
    }

    private void Refresh()
    {
        bool filled = profileReference != null;

        if (usernameLabel != null)
        {
            usernameLabel.text = filled ? profileReference.username : string.Empty;
        }

        if (background != null)
        {
            background.color = profileColor;
        }

        if (filledContent != null)
        {
            filledContent.SetActive(filled);
        }

        if (emptyContent != null)
        {
            emptyContent.SetActive(!filled);
        }
    }
}
