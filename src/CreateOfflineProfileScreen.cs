using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CreateOfflineProfileScreen : MonoBehaviour
{
    [SerializeField]
    private InputField usernameInputField;

    private void OnEnable()
    {
        this.usernameInputField.text = string.Empty;

        // Put a small delay here because the "Go" button of the screen you came from will be actively "Selected" in the EventSystemManager
        // It takes a single frame for that to occur, so give it a generous delay
        BBJuice.NextThink(1, delegate ()
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(this.usernameInputField.gameObject);
        });
    }

    public void GoClicked()
    {
        GoClicked(this.usernameInputField.text);
    }

    public void GoClicked(string value)
    {
        Profile profile = ProfileController<Profiles, Profile>.CreateProfile(GetComponentInParent<ProfileManagement>().CurrentProfileWidget.ProfileNumber);
        profile.OnlineProfile = false;
        profile.username = this.usernameInputField.text;
        ProfileController<Profiles, Profile>.SaveProfile(profile);
        // Becomes the current profile before the broadcast, so SelectProfile sees the new one.
        ProfileController<Profiles, Profile>.CurrentProfileIndex = profile.index;

        ZalmeLio.Hsm.Broadcast(Signals.SelectProfile);
    }
}
