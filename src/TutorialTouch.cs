using UnityEngine;
using UnityEngine.UI;

// Defines the behaviour of the "finger" animation displayed during tutorials
[ExecuteInEditMode]
public class TutorialTouch : MonoBehaviour
{
	public RectTransform widget { get {return _widget;} }

#region Animation parameters
	[InspectorNote("Animation", "")]
	
	// The position of the tap relative to the tutorial panel
	public Vector2 position = new Vector2();
	
	// If true, the finger will dip down and the shadow will appear
	public bool touching = false;
	
	// Touch animation speed
	[SerializeField] private float _touchSpeed = 0.25f;
	
	// Touch position when lifted
	[SerializeField] private Vector3 _touchLiftPosition = Vector3.down;
	
	// If 0, follows `position`; if 1, follows `target`
	[Range(0,1)] public float onTarget = 0;
	
	// The object that the tap is following when `onTarget` is 1
	public Transform target;

#endregion

#region References
	[InspectorNote("References", "")]

	[SerializeField] private RectTransform _widget;
	[SerializeField] private RectTransform _hand;
	[SerializeField] private RectTransform _shadow;
	[SerializeField] private Camera _camera;
	[SerializeField] private BBTweenType _touchTween;
	
#endregion

#region Private members

	private bool _lastTouching;
	private Vector2 _lastPosition;
	private CanvasGroup _handGroup;
	private CanvasGroup _shadowGroup;
	
#endregion
	// Use this for initialization
	void Start ()
	{
		_handGroup = _hand.GetComponent<CanvasGroup>();
		_shadowGroup = _shadow.GetComponent<CanvasGroup>();
				
		UpdatePosition(false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// In edit mode changes are applied at once without tweens, so the inspector preview
		// matches the values.
		UpdatePosition(Application.isPlaying);
	}
	
	// Updates the finger's position and animation values
	public void UpdatePosition(bool animated)
	{
		// Does nothing until the widget, hand and shadow are all assigned.
		if (_widget == null || _hand == null || _shadow == null)
			return;
			
		PerformTouch(this.touching, animated);
		
		Vector2 pos = this.position;
		
		if (target != null && _camera != null)
		{
			// Viewport points run 0..1 like anchors, so they can be blended and used as anchors
			// directly. Example: position (0.2,0.2), target at (0.6,0.4), onTarget 0.5 gives
			// (0.4,0.3).
			Vector2 vp = _camera.WorldToViewportPoint(target.position);
			pos = bbMath.Lerp(this.position, vp, this.onTarget);
		}
		// Anchors are written only when the position actually changes.
		if (_lastPosition != pos)
		{
			_widget.anchorMin = _widget.anchorMax = pos;
			_lastPosition = pos;
		}
	}
	
	private void PerformTouch(bool touchValue, bool animated)
	{
		// Acts only when `touching` changed since the last call, so tweens are not restarted every
		// frame.
		if (touchValue != _lastTouching)
		{
			this.touching = touchValue;
			Vector3 pos = touching ? Vector3.zero : _touchLiftPosition;
			float alpha = touching ? 1 : 0;
			Vector3 scale = touching ? Vector3.one : Vector3.zero;
			
			if (animated)
			{
				// The fade starts from the shadow's current alpha, so a reversal mid-fade does not
				// jump.
				float lastAlpha = _shadowGroup.alpha;
				BBJuice.MoveTo(_hand.gameObject, pos, _touchSpeed,
					BBJuice.Options.UseLocalSpace().Tween(_touchTween).Single("touch"));
				BBJuice.Juice(_shadow, 
					delegate(float t) {
						_shadowGroup.alpha = bbMath.Lerp(lastAlpha, alpha, t);
					},
					_touchSpeed, BBJuice.Options.UseLocalSpace().Single("touch"));
				BBJuice.ScaleTo(_shadow.gameObject, scale, _touchSpeed,
					BBJuice.Options.UseLocalSpace().Single("touch"));
			}
			else
			{
				_hand.transform.localPosition = pos;
				_shadowGroup.alpha = alpha;
			}
			
			_lastTouching = this.touching;
		}
	}
	
	/// <summary>
	/// Helpers to read or set only the alpha of an Image's color.
	/// </summary>
	public static float Alpha(Image image) {return image.color.a;}
	public static float Alpha(Image image, float alpha)
	{
		Color col = image.color;
		col.a = alpha;
		image.color = col;
		return image.color.a;
	}
}
