/*
 * On each enable, copies the current profile's username into the Text on this object; with no
 * current profile the text is left as it was.
 */
using UnityEngine;

public class SetUsernameLabel : MonoBehaviour
{
    public void OnEnable()
    {
        if (ProfileController<Profiles, Profile>.HasCurrentProfile)
        {
            GetComponent<UnityEngine.UI.Text>().text = ProfileController<Profiles, Profile>.CurrentProfile.username;
        }
    }
}
