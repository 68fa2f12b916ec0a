/*
 * Checks that both fields are filled, sends a login request through AccountManager, and on status
 * 200 creates and saves an online profile in the slot of the current profile widget. It then
 * broadcasts SelectProfile.
 */
using PelviVio;
using System.Collections;
using UnityEngine;

public class LoginToProfileScreen : MonoBehaviour
{
    [SerializeField]
    private UIInput usernameInput;
    [SerializeField]
    private UIInput passwordInput;

    public void GoButtonPressed()
    {
        Debug.Log("Go Button pressed, attempting to log in");

        // Only the empty string is rejected; a value of spaces passes.
        if (usernameInput.value.Equals(string.Empty))
        {
            Debug.LogWarning("The username was not filled in, returning.");
            return;
        }

        if (passwordInput.value.Equals(string.Empty))
        {
            Debug.LogWarning("The password was not filled in, returning.");
            return;
        }

        Debug.Log("Attempting a login");
        // LoginCompleted runs as the continuation of the login routine and reads its HTTP.Response
        // result.
        AccountManager.Login(usernameInput.value, passwordInput.value).ContinueWith<HTTP.Response>(LoginCompleted);
    }

    private IEnumerator LoginCompleted(RetroRoutine<HTTP.Response> routine)
    {
        Debug.Log("Login Completed" + routine.Result.status);
        switch (routine.Result.status)
        {
            case 200:
                CreateNewOnlineProfile();
                break;

            // Any status except 200 only logs a warning, and no profile is created.
            default:
                Debug.LogWarning("Status was not defined");
                break;
        }
        yield return null;
    }

    private void CreateNewOnlineProfile()
    {
        // The profile number comes from the ProfileManagement found on a parent, so this screen
        // must sit under one.
        Profile profile = ProfileController<Profiles, Profile>.CreateProfile(GetComponentInParent<ProfileManagement>().CurrentProfileWidget.ProfileNumber);
        profile.OnlineProfile = true;
        profile.username = this.usernameInput.value;
        ProfileController<Profiles, Profile>.SaveProfile(profile);
        ZalmeLio.Hsm.Broadcast(Signals.SelectProfile);
        Debug.Log("created, should return to profile select");
    }
}
