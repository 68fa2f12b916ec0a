/*
 * Hides an instruction panel. It is hidden at start if the profile says it was seen, or a swipe
 * slides it down one screen height and then deactivates it.
 */
using UnityEngine;

public class HideWhenSwiped : MonoBehaviour
{
  #region Variables

  [SerializeField]
  UIPanel _panel;

  [SerializeField]
  BBGesture _gesture;


  #endregion

  #region Unity Methods

  void Start()
  {
    if (ProfileController<Profiles, Profile>.CurrentProfile.seenComicInstructions)
    {
      _panel.gameObject.SetActive(false);
    }
  }

  void OnEnable()
  {
    // The callback is registered only while enabled, so a disabled component ignores swipes.
    _gesture.AddCallback(OnSwipe);
  }

  void OnDisable()
  {
    _gesture.RemoveCallback(OnSwipe);
  }

  #endregion

  #region Implementation

  void OnSwipe(BBGestureType gestureType, BBGesture.BBGestureTouch gestureTouch)
  {
    if (gestureType != BBGestureType.Swipe) return;
    Hide(delegate()
    {
      _panel.gameObject.SetActive(false);
    });
  }

  void Hide(System.Action action)
  {
    // The flag is set when the swipe happens, not when the slide ends.
    ProfileController<Profiles, Profile>.CurrentProfile.seenComicInstructions = true;

    Vector3 start = _panel.transform.localPosition;
    // The target sits one active height of the first UIRoot below the panel's current position.
    Vector3 target = start + new Vector3(0f, -UIRoot.list[0].activeHeight);

    BBJuice.Juice(this,
                  delegate(float t) { _panel.transform.localPosition = bbMath.Lerp(start, target, t); }, 
                  0.5f, 
                  BBJuice.Options.TweenQuadIn().
                    CallbackEnd(delegate(object o) { if (action != null) action(); }));
  }

  #endregion
}
