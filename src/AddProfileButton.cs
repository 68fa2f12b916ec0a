/*
 * Handles a click on a profile slot. An empty slot broadcasts ManageProfiles with its slot number,
 * while a filled one loads that profile, makes its index current and broadcasts MainMenu.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using ZalmeLio;

public class AddProfileButton : MonoBehaviour, IPointerClickHandler
{
  private ProfileWidget _widget;

  void Awake()
  {
    _widget = GetComponentInParent<ProfileWidget>();
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    if (_widget.ProfileReference == null)
    {
      Hsm.Broadcast(Signals.ManageProfiles, _widget.ProfileNumber);

      Debug.Log("==================== Manage Profiles");
    }
    else
    {
      ProfileController<Profiles, Profile>.CurrentProfileIndex = ProfileController<Profiles, Profile>.LoadProfile(_widget.ProfileNumber).index;
      Hsm.Broadcast(Signals.MainMenu, _widget.ProfileNumber);

      Debug.Log("==================== Main Menu");
    }
  }
}
