/*
 * Manages four profile slot widgets cloned from a prototype. OnEnable builds them once and slides
 * them in staggered. InitializeProfiles binds each slot to the stored profile with the same index.
 * Deletion goes through a confirmation screen whose callback removes the profile.
 */
using System;
using UnityEngine;

public class ProfileSelectScreen : MonoBehaviour 
{
    /// <summary>
    /// Fixes the slot count. profileColors needs at least this many entries, and OnEnable addresses
    /// indices 0 to 3 directly.
    /// </summary>
    private const int MAX_AMOUNT_OF_PROFILES = 4;
    
    [SerializeField]
    private ProfileWidget profileWidgetPrototype;

    [SerializeField]
    private DeleteProfileConfirmationScreen deleteProfileConfirmationScreen;

    [SerializeField]
    private Color[] profileColors;

    private ProfileWidget[] profileWidgets;

    private ProfileWidget profileToDelete;

    public void OnEnable() 
    {
        BBJuice.Validate();
        
        // Widgets are created only on the first enable and reused afterwards.
        if (profileWidgets == null)
        {
            profileWidgets = new ProfileWidget[MAX_AMOUNT_OF_PROFILES];
            
            for (int i = 0; i < profileWidgets.Length; i++)
            {
                profileWidgets[i] = Instantiate(profileWidgetPrototype);
                // Clones take the prototype's parent and local transform. They are then parked
                // left of the parent at anchor x -1.5, with no profile until InitializeProfiles
                // runs.
                profileWidgets[i].transform.SetParent(profileWidgetPrototype.transform.parent);
                profileWidgets[i].transform.localPosition = profileWidgetPrototype.transform.localPosition;
                profileWidgets[i].transform.localScale = profileWidgetPrototype.transform.localScale;
                profileWidgets[i].transform.localRotation = profileWidgetPrototype.transform.localRotation;
               
                Vector2 offscreenPosition = new Vector2(-1.5f, 1);
                profileWidgets[i].rectTransform.anchorMax = offscreenPosition;
                profileWidgets[i].rectTransform.anchorMin = offscreenPosition;
                
                profileWidgets[i].ProfileReference = null;
                profileWidgets[i].ProfileNumber = i;
                profileWidgets[i].profileColor = profileColors[i];
                profileWidgets[i].screen = this; 
                profileWidgets[i].gameObject.SetActive(true);
            }
        }
        
        // The prototype stays hidden so only the clones show.
        profileWidgetPrototype.gameObject.SetActive(false);

        float time = .35f;
        float delayStart = .25f;
        float delayIncrement = .1f;

        // Slots are animated from the rightmost inward, each over 0.35. Slot 3 starts after 0.25
        // and lands at anchor x 0.75; slot 0 starts last, after 0.55, and lands at x 0.
        MoveWidgetIn(profileWidgets[3], time, delayStart + delayIncrement * 0, .75f);
        MoveWidgetIn(profileWidgets[2], time, delayStart + delayIncrement * 1, .50f);
        MoveWidgetIn(profileWidgets[1], time, delayStart + delayIncrement * 2, .25f);
        MoveWidgetIn(profileWidgets[0], time, delayStart + delayIncrement * 3, 00f);
    }

    private void MoveWidgetIn(ProfileWidget widget, float time, float delay, float position) {
        RectTransform rect = widget.GetComponent<RectTransform>();
        Vector2 start = new Vector2(-1.5f, 1f);
        Vector2 end = new Vector2(position, 1f);
        // Min and max anchors are set to the same point, so the widget is placed by its anchor
        // with y fixed at 1.
        BBJuice.Juice(rect, t => { rect.anchorMax = rect.anchorMin = bbMath.Lerp(start, end, t); }, time, BBJuice.Options.TweenAnimationCurve("ProfileWidgetMove").Delay(delay).Single("in"));
    }
    
    public void InitializeProfiles()
    {
        for (int i = 0; i < MAX_AMOUNT_OF_PROFILES; i++)
        {
            // Slot i shows profile i. OnEnable must have built profileWidgets before this runs.
            profileWidgets[i].ProfileReference = ProfileController<Profiles, Profile>.GetProfile(i, false);
        }
    }

    public void DeleteProfileClicked(ProfileWidget profileToDelete)
    {
        if (profileToDelete != null)
        {
            Debug.Log("About to delete profile number " + profileToDelete.ProfileNumber);
            // Kept until the confirmation answers, because the callback receives only a bool.
            this.profileToDelete = profileToDelete;
            deleteProfileConfirmationScreen.Enable(profileToDelete.ProfileReference.username, DeletionConfirmation);
        }
        else
        {
            Debug.LogError("Method called from something other than a profile widget");
        }
    }

    private void DeletionConfirmation(bool confirmation)
    {
        Debug.LogFormat("Confirmation received: {0}", confirmation);
        
        // A refusal or a missing pending widget deletes nothing. The pending widget is cleared
        // either way, so a later answer cannot act on it.
        if (confirmation && profileToDelete != null)
        {
            ProfileController<Profiles, Profile>.DeleteProfile(profileToDelete.ProfileReference);
            profileToDelete.ProfileReference = null;
        }

        profileToDelete = null;

    }
}
