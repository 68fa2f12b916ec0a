/*
 * Slides a notification panel up from below the screen for each newly earned achievement on the
 * current profile, one at a time. A single coroutine drains the profile's queue of new
 * achievements. Each achievement message only restarts the coroutine when it is not already
 * running, and the running loop rechecks the queue, so later arrivals join it. The stored
 * coroutine handle is the shared state: it is cleared when the queue empties, when the component
 * is disabled, and on enable.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;

using ZalmeLio;

public class AchievementNotification : MonoBehaviour 
{
  [SerializeField]
  private RectTransform _panel;

  [SerializeField]
  private Text _name;
  
  [SerializeField]
  private Text _description;
  
  [SerializeField]
  private Image _sprite;
  
  static public readonly Vector2 OFFSCREEN = new Vector2(0.5f, -0.25f);
  static public readonly Vector2 ONSCREEN = new Vector2(0.5f, 0);
  
  private IEnumerator _achievementQueue;
  
  void OnEnable() {
    Messenger.AddListener<MessageAchievement>(HandleAchievement);
    _panel.anchorMin = _panel.anchorMax = OFFSCREEN;
    _panel.gameObject.SetActive(false);
    
    // Clearing the handle here makes StartQueue launch a fresh coroutine on every enable.
    _achievementQueue = null;
    
    StartQueue();
  }
  
  void OnDisable() {
    Messenger.RemoveListener<MessageAchievement>(HandleAchievement);
    
    EndQueue();
  }
  
  private void StartQueue() {
    if (_achievementQueue == null) {
      _achievementQueue = StartQueueCoroutine();
      StartCoroutine(_achievementQueue);
    }
  }
  
  private IEnumerator StartQueueCoroutine() {
    // Holds notifications back while the level intro plays; with no level controller it goes ahead
    // at once.
    while(LevelController.Instance != null && LevelController.Instance.InIntro) {
      yield return null;
    }
    
    _panel.anchorMin = _panel.anchorMax = OFFSCREEN;
    _panel.gameObject.SetActive(true);
    
    while(ProfileController<Profiles, Profile>.CurrentProfile.HasNewAchievements()) {
      yield return new WaitForSeconds(0.1f);
      
      AchievementItem item = ProfileController<Profiles, Profile>.CurrentProfile.PopNewAchievement();
      
      // Empty entries are skipped rather than shown as a blank panel.
      if (item == null) {
        continue;
      }
      
      _name.text          = item.title;
      _description.text   = item.earnedDescription;
      _sprite.sprite      = item.image;
      
      // Each shown item takes about 3.6 s: a 0.1 s pause, a 0.25 s slide in, a 3 s hold and a 0.25
      // s slide out.
      yield return BBJuice.Juice(_panel, t => {
        _panel.anchorMin = _panel.anchorMax = bbMath.Lerp(OFFSCREEN, ONSCREEN, t);
      }, 0.25f, BBJuice.Options.TweenCubicIn());
      
      yield return new WaitForSeconds(3);
      
      yield return BBJuice.Juice(_panel, t => {
        _panel.anchorMin = _panel.anchorMax = bbMath.Lerp(ONSCREEN, OFFSCREEN, t);
      }, 0.25f, BBJuice.Options.TweenCubicIn());
    }
    
    _panel.gameObject.SetActive(false);
    _achievementQueue = null;
  }
  
  private void EndQueue() {
    if (_achievementQueue != null) {
      StopCoroutine(_achievementQueue);
      _achievementQueue = null;
    }
  }

  private void ShowAchievement()
  {
    ProfileController<Profiles, Profile>.CurrentProfile.PopNewAchievement();
  }
  
  private void HandleAchievement(MessageAchievement message) {
    StartQueue();
  }
}
