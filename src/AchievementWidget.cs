/*
 * Shows one achievement row with its title, description, image and a progress fill. The row is
 * dimmed to half alpha until the achievement is complete, and its background is mirrored on
 * alternating rows.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementWidget : MonoBehaviour
{
  [SerializeField]
  private Text _title;

  [SerializeField]
  private Text _description;

  [SerializeField]
  private Image _progressSprite;

  [SerializeField]
  private Image _image;

  [SerializeField]
  private Image _background;

  private AchievementItem _item;
  public AchievementItem item
  {
    get { return _item; }
    set
    {
      _item = value;

      if (_item != null)
      {
        _title.text = _item.title;
        _description.text = _item.Description;
        // The fill shows what remains: progress 0.25 gives a fill of 0.75.
        _progressSprite.fillAmount = 1 - _item.Progress;

        _image.sprite = _item.image;

        if (_item.Complete)
        {
          SetAlpha(_title, 1);
          SetAlpha(_description, 1);
          SetAlpha(_image, 1);
        }
        else
        {
          SetAlpha(_title, 0.5f);
          SetAlpha(_description, 0.5f);
          SetAlpha(_image, 0.5f);
        }
      }
      else
      {
        Debug.LogWarning(string.Format("Supplied achievement item is null in {0}", this.name));
      }
    }
  }

  private void SetAlpha(Graphic graphic, float alpha)
  {
    Color c = graphic.color;
    c.a = alpha;
    graphic.color = c;
  }

  private int _index;
  public int index
  {
    set
    {
      _index = value;

      // Odd indices keep the background unflipped (x scale 1), while even ones mirror it (-1).
      float side = (_index & 1) != 0 ? 1 : -1;

      _background.transform.localScale = new Vector3(side, 1, 1);

      Shadow shadow = _background.GetComponent<Shadow>();
      // Taking the absolute value first makes the shadow's x sign follow the side whatever it was
      // before, e.g. 3 becomes -3 on index 2.
      shadow.effectDistance = new Vector2(Mathf.Abs(shadow.effectDistance.x) * side, shadow.effectDistance.y);
    }
  }

  void OnEnable()
  {
    // Reapplies a stored item so the shown values refresh whenever the row is enabled.
    if (_item != null)
    {
      item = _item;
    }
  }

  void Start()
  {
    if (_item != null)
    {
      item = _item;
    }
  }
}
