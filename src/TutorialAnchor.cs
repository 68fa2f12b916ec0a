/*
 * Moves a UI widget to a normalized point by writing position into the relative value of all four
 * of its anchors, in edit mode as well as play mode. The anchors are rewritten only when position
 * differs from the last value written.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TutorialAnchor : MonoBehaviour
{
    #region Members

    
    [InspectorNote("Animation", "")]
    public Vector2 position;

    
    [InspectorNote("References", "")]
    [SerializeField] private UIWidget _widget = null;

    [ContextMenu("Flip X")]
    void FlipX()
    {
        // Mirrors x about the centre: 0.2 becomes 0.8.
        position.x = 0.5f - (position.x - 0.5f);
    }

    #endregion

    #region Properties

    public UIWidget widget
    {
        get
        {
            return _widget;
        }
    }

    #endregion

    #region Methods

    Vector2 _lastPosition;

    void Start()
    {
        UpdatePosition(false);
    }
    void Update()
    {
        UpdatePosition(Application.isPlaying);
    }

    public void UpdatePosition(bool animated)
    {
        if (_widget == null)
            return;

        if(_lastPosition != position)
        {
            _widget.bottomAnchor.relative = position.y;
            _widget.topAnchor.relative = position.y;
            _widget.rightAnchor.relative = position.x;
            _widget.leftAnchor.relative = position.x;

            _lastPosition = position;
        }
    }

    #endregion
}
