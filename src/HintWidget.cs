using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On-screen bubble for an EnvironmentalHint. It follows the hint's point through the game camera,
/// offset by the hint's local position from the hint's pivot, shows the hint's sprite or
/// animation, and is tinted while the hint is occupied only by characters that cannot use it.
/// </summary>
public class HintWidget : MonoBehaviour
{
    public RectTransform widget;
    public Image sprite;
    public Color invalidColor = new Color(1f, 0.4f, 0.4f, 1f);

    private EnvironmentalHint _hint;
    private CanvasGroup _group;
    private float _animationStart;

    public EnvironmentalHint hint
    {
        get { return _hint; }
        set
        {
            _hint = value;
            _animationStart = Time.time;

            if (_hint != null && sprite != null)
            {
                Sprite still = SpriteFactory.GetSprite(_hint.sprite);
                if (still != null)
                {
                    sprite.sprite = still;
                }
            }
        }
    }

    /// <summary>
    /// Opacity of the whole bubble, kept on a CanvasGroup added when the widget has none.
    /// </summary>
    public float alpha
    {
        get { return Group.alpha; }
        set { Group.alpha = value; }
    }

    private CanvasGroup Group
    {
        get
        {
            if (_group == null)
            {
                _group = GetComponent<CanvasGroup>();
                if (_group == null)
                {
                    _group = gameObject.AddComponent<CanvasGroup>();
                }
            }
            return _group;
        }
    }

    void LateUpdate()
    {
        if (_hint == null)
        {
            return;
        }

        Camera camera = (GameController.Instance != null) ? GameController.Instance.gameCamera : Camera.main;
        RectTransform rect = (widget != null) ? widget : GetComponent<RectTransform>();

        if (camera != null && rect != null)
        {
            Vector3 point = camera.WorldToViewportPoint(_hint.transform.position);
            Vector2 pivot = PivotPoint(_hint.pivot);
            Vector2 offset = _hint.localPosition;

            // The bubble opens away from its origin: with the origin to the right of the hint on
            // screen, pivot and offset are mirrored so the bubble sits on the other side.
            if (_hint.hintOrigin != null && camera.WorldToViewportPoint(_hint.hintOrigin.position).x > point.x)
            {
                pivot.x = 1f - pivot.x;
                offset.x = -offset.x;
            }

            rect.anchorMin = rect.anchorMax = new Vector2(point.x, point.y);
            rect.pivot = pivot;
            rect.anchoredPosition = offset;
        }

        if (sprite != null)
        {
            sprite.color = _hint.invalid ? invalidColor : Color.white;

            if (_hint.hintAnimation != null)
            {
                Sprite frame = _hint.hintAnimation.Frame(Time.time - _animationStart);
                if (frame != null)
                {
                    sprite.sprite = frame;
                }
            }
        }
    }

    /// <summary>
    /// Pivots are laid out three to a row from the top left, so TopLeft is (0, 1) and BottomRight
    /// is (1, 0).
    /// </summary>
    private static Vector2 PivotPoint(UIWidget.Pivot pivot)
    {
        int index = (int)pivot;
        return new Vector2((index % 3) * 0.5f, 1f - (index / 3) * 0.5f);
    }
}
