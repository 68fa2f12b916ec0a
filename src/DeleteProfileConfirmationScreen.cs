/*
 * Shows a delete-profile prompt for a username and reports the answer once through the stored
 * callback. Enable must run before Confirm or Cancel, because the callback is only assigned there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DeleteProfileConfirmationScreen : MonoBehaviour
{
    private Action<bool> ConfirmationMessage;
    [SerializeField]
    private Text usernameLabel;

    public void Enable(string username, Action<bool> confirmationCallback)
    {
        this.gameObject.SetActive(true);
        this.usernameLabel.text = "Are you sure you want to delete the profile " + username + " from this device";
        ConfirmationMessage = confirmationCallback;
    }

    public void Confirm()
    {
        // The callback runs before the screen is deactivated.
        ConfirmationMessage(true);
        this.gameObject.SetActive(false);
    }

    public void Cancel()
    {
        ConfirmationMessage(false);
        this.gameObject.SetActive(false);
    }
}
