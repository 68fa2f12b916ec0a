/*
 * Frames one region of a comic image at a time. Regions are rects in coordinates normalized to
 * this RectTransform; AnimatePanel converts them with Scale, then scales and moves this transform
 * so the chosen region fits the parent rect, tweened or snapped. Paging comes from ComicLoader's
 * buttons through the static Instance, or from swipes on a BBGesture found in the scene, and each
 * move updates those buttons' interactable state. Arriving at or leaving the last region posts
 * ComicEnd or ComicLeaveEnd, which ComicLoader uses for its Continue button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Signal = ZalmeLio.Hsm.Signal;
using UnityEngine;

public class ComicViewer : MonoBehaviour {
	public class Signals : Signal {
		public static int ComicEnd = ZalmeLioInternals.EventSignal.Define("ComicEnd", 1);
		public static int ComicLeaveEnd = ZalmeLioInternals.EventSignal.Define("ComicLeaveEnd", 1);
	}

	public static ComicViewer Instance { get; private set; }

	[SerializeField] List<Rect> regions;
	[SerializeField] CanvasGroup _canvasGroup;

	public List<Rect> Regions {
		get { return regions; }
		set { regions = value; }
	}

	public CanvasGroup canvasGroup {
		get { return _canvasGroup; }
	}

	RectTransform _rect;
	public RectTransform rect {
		get {
			if(_rect == null) {
				CacheRect();
			}

			return _rect; 
		}
	}

	RectTransform _parentRect;
	CanvasGroup _panel;

	public CanvasGroup panel {
		get {
			if(_panel == null) {
				_panel = GetComponent<CanvasGroup>();
			}

			return _panel; 
		}
	}

 	/// <summary>
 	/// Stores this RectTransform and its parent's. The parent rect is the frame that regions are
 	/// fitted into; a missing rect or parent is only logged.
 	/// </summary>
 	void CacheRect() {
		_rect = GetComponent<RectTransform>();

		if(_rect != null && _rect.parent != null) {
			_parentRect = _rect.parent.GetComponent<RectTransform>();
		}else if(_rect == null) {
			Debug.LogFormat("Rect is null : {0}", name);
		}else if(_rect.parent == null) {
			Debug.LogFormat("Rect parent is null : {0}", name);
		}
	}

	BBGesture gesture;

	int _position;

	void Awake () {

		if(Instance == null) {
			Instance = this;
		}

		// get rect then parent
		CacheRect();
	}

	void OnEnable() {
		if(gesture == null) {
			gesture = FindObjectOfType<BBGesture>();
		}

		if(gesture != null) {
			gesture.AddCallback(OnGestureComic);
		}

		if(Instance == null) {
			Instance = this;
		}
	}

	void Start() {
		GotoPanel(0, false);
	}

	void OnDisable() {
		if(gesture != null) {
			gesture.RemoveCallback(OnGestureComic);
		}

		if(Instance == this) {
			Instance = null;
		}
	}

	public void NextPage() {
		GotoPanel(_position + 1);
	}

	public bool HasNextPage() {
		return _position < (regions.Count - 1);
	}

	public void PreviousPage() {
		GotoPanel(_position - 1);
	}

	public bool HasPreviousPage() {
		return _position > 0;
	}

	/// <summary>
	/// Swipe direction 1 pages back and 0 pages forward; other directions are ignored.
	/// </summary>
	void OnGestureComic(BBGestureType type, BBGesture.BBGestureTouch gesture) {
		if(type == BBGestureType.Swipe) {
			var direction = gesture.SwipeDirectionFromArc("TurnPages");

			if(direction == 1) {
				PreviousPage();
			}else if(direction == 0) {
				NextPage();
			}
		}
	}

	void UpdateButtons() {
		if(ComicLoader.Instance != null && Instance != null) {
			ComicLoader.Instance.previousButton.interactable = Instance.HasPreviousPage();
			ComicLoader.Instance.nextButton.interactable = Instance.HasNextPage();
		}
	}

	void GotoPanel(int position, bool animate = true) {
		StartCoroutine(AnimatePanel(position, animate));
	}

	IEnumerator AnimatePanel(int position, bool animate) {
		// Without animation, the panel is transparent for the one frame this yields, then restored
		// before the snap.
		if(!animate) {
			panel.alpha = 0;
		}

		yield return null;

		if(!animate) {
			panel.alpha = 1;
		}

		var lastPosition = _position;

		// Requests beyond either end are clamped, so NextPage on the last region stays there.
		_position = Mathf.Clamp(position, 0, regions.Count - 1);
		UpdateButtons();

		Vector3 scale = Scale(regions[_position].size);

		// Chooses width or height fit: a region at least as wide in aspect as the parent fits
		// width, otherwise height fits. Example: region 400x200 in a 800x600 parent
		// fits width, scale 2.
		var rectAspect = scale.x / scale.y;
		var aspect = _parentRect.rect.width / _parentRect.rect.height;

		var parentWider = aspect > rectAspect;

		if(!parentWider) {
			scale = Vector3.one / (scale.x / _parentRect.rect.width);
		}else{
			scale = Vector3.one / (scale.y / _parentRect.rect.height);
		}

		if(animate) {
			BBJuice.ScaleTo(gameObject, scale, 0.25f, BBJuice.Options.Single("scaleComic").TweenCubicOut());

			BBJuice.MoveTo(gameObject,
				-Vector3.Scale(Scale(regions[_position].center), scale),
				0.25f,
				BBJuice.Options.Single("moveComic").UseLocalSpace().TweenCubicOut());

			SoundFactory.Prefetch("menuSlide").SetPitchByLength(0.25f).Play();
		}else{
			// Places the region's center, converted to pixels and scaled, at the local origin.
			transform.localPosition = -Vector3.Scale(Scale(regions[_position].center), scale);
			transform.localScale = scale;
		}

		// ComicEnd fires on arriving at the last region, or on any non-animated show of it, and
		// ComicLeaveEnd fires on moving off it. With 3 regions, going from index 2 to 1 posts
		// ComicLeaveEnd.
		if(position == regions.Count - 1 && (position != lastPosition || !animate)) {
			Messenger.Post(Signals.ComicEnd);
		}else if(position <= regions.Count - 1 && _position != lastPosition && lastPosition == regions.Count - 1) {
			Messenger.Post(Signals.ComicLeaveEnd);
		}
	}

	/// <summary>
	/// Turns normalized coordinates into this rect's units: (0.5, 0.25) on an 800x400 rect gives
	/// (400, 100).
	/// </summary>
	public Vector3 Scale(Vector2 vector) {
		return new Vector3(vector.x * rect.rect.width, vector.y * rect.rect.height);
	}

	public Vector3 InverseScale(Vector3 vector) {
		return new Vector3(vector.x / rect.rect.width, vector.y / rect.rect.height);
	}

	/// <summary>
	/// Clearing the cache makes the next rect access re-read both this rect and the new parent's.
	/// </summary>
	void OnTransformParentChanged() {
		_rect = null;
	}
}
