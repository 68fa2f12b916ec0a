/*
 * Builds a scrolling list with one widget per achievement held by the achievement controller, each
 * cloned from a hidden prototype. Shade images at the top and bottom edges fade in to show that
 * more content lies beyond them. The list is built on the first enable, and the view is reset to
 * the top each time it is shown.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class AchievementPanel : MonoBehaviour
{
  [SerializeField]
  private AchievementWidget _achievementPrototype;
  
  [SerializeField]
  private ScrollRect _scrollView;
  
  [SerializeField]
  private Scrollbar _scrollBar;
  
  [SerializeField]
  private Image _bottomLimit;
  
  [SerializeField]
  private Image _topLimit;
  
  [SerializeField]
  private Color _limitColor = new Color(0, 0, 0, 0.25f);
  
  [SerializeField]
  private float _limitTime = 0.1f;
  
  private List<AchievementWidget> _achievementWidgets;

  private void Initialize()
  {
    GameObject parent = _achievementPrototype.transform.parent.gameObject;

    if (_achievementWidgets == null)
    {
      _achievementWidgets = new List<AchievementWidget>();
    }

    // Widgets from any earlier build are destroyed so a rebuild does not duplicate rows.
    _achievementWidgets.ForEach(w => {
        Destroy(w.gameObject);
      });

    _achievementWidgets.Clear();

    // The prototype is active only while cloning, so the clones start active and the prototype
    // itself stays hidden.
    _achievementPrototype.gameObject.SetActive(true);

    int index = 0;
    foreach (AchievementItem achievement in GlobalObject<AchievementController>.Instance.achievements)
    {
      AchievementWidget widget = NGUITools.AddChild(parent, _achievementPrototype.gameObject).GetComponent<AchievementWidget>();
      widget.item = achievement;
      widget.index = index;

      ++index;

      _achievementWidgets.Add(widget);
    }

    _achievementPrototype.gameObject.SetActive(false);
  }

  void OnEnable()
  {
    if (_achievementWidgets == null || _achievementWidgets.Count == 0)
    {
      Initialize();
    }

    _scrollView.verticalNormalizedPosition = 1;

    _topLimit.color     = _scrollView.verticalNormalizedPosition > 0 ? _limitColor : Color.clear;
    _bottomLimit.color  = _scrollView.verticalNormalizedPosition < 1 ? _limitColor : Color.clear;
  }

  void Update()
  {
    // Each frame the shades move a small step toward their target, e.g. 1/60 s × 0.1 ≈ 0.0017 of
    // the way; the top shade aims for visible once scrolled below the top (1), the bottom one
    // while above 0.01.
    _topLimit.color     = bbMath.Lerp(_topLimit.color,      _scrollView.verticalNormalizedPosition < 1    ? _limitColor : Color.clear, Time.deltaTime * _limitTime);
    _bottomLimit.color  = bbMath.Lerp(_bottomLimit.color,   _scrollView.verticalNormalizedPosition > 0.01f ? _limitColor : Color.clear, Time.deltaTime * _limitTime);
  }
}
