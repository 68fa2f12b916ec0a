/*
 * Turns raw touches from UserInput into gesture events on a camera object: taps, swipes, drags,
 * holds, moves, and finger down and up. Each frame, Update looks for touches that began and passes
 * the touch filters, and wraps each one in a BBGestureTouch. That touch object is fed every later
 * frame until its finger ends or is cancelled. BBGestureTouch classifies the movement and reports
 * each event back through OnGesture. OnGesture hands the event first to every region, which only
 * acts if the touch began inside its viewport rectangle, and then to the global callbacks. Swipe
 * angles can be mapped to equal segments or to weighted arcs in named arc sets, which Initialize
 * lays out once in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class BBGesture : MonoBehaviour 
{
    /// <summary>
    /// Picks the unit that CalcDistance returns, so FullMagnitude, and the swipe, tap and drag
    /// thresholds compared against it, follow this choice.
    /// </summary>
    [NamedToggle("Measurements in <b><color=white>Millimetres</color></b>", "Measurements in <b><color=white>Pixels</color></b>")]
    public bool distanceInMillimetres;
    
    public delegate void BBGestureResponse (BBGestureType gestureType, BBGestureTouch gestureTouch);
	public List<BBGestureRegion> regions;
    public bool enforceUniqueRegionNames;
    /// <summary>
    /// Cached and shared by every instance. Awake seeds it from defaultDPI, so Screen.dpi is only
    /// read when that seed is zero or negative, and 72 is used when the screen reports no DPI.
    /// </summary>
    public static float DPI
    {
        get
        {
            if (_dpi <= 0f)
            {
                _dpi = Screen.dpi;
                if (_dpi <= 0f)
                    _dpi = 72f;
            }

            return _dpi;
        }
    }

    /// <summary>
    /// There are 25.4 millimetres per inch. At 72 DPI, 50.8 mm gives 50.8 × 72 / 25.4 = 144 pixels.
    /// </summary>
    public static float CalcPixelDistanceFromMM(float mmDistance)
    {
        return (mmDistance * DPI) / 25.4f;
    }

    /// <summary>
    /// The inverse of CalcPixelDistanceFromMM, applied only when distanceInMillimetres is set. At
    /// 72 DPI, 144 pixels becomes 50.8 mm.
    /// </summary>
    public float CalcDistance(float pixelDistance)
    {
        if (!distanceInMillimetres)
            return pixelDistance;

        return (pixelDistance / DPI) * 25.4f;
    }

    public Vector3 CalcDistance(Vector3 pixelDistance)
    {
        if (!distanceInMillimetres)
            return pixelDistance;

        return (pixelDistance / DPI) * 25.4f;
    }

    Camera _camera;
    /// <summary>
    /// Fetched on first use and cached, because the touch objects convert positions through it
    /// every frame.
    /// </summary>
    public Camera camera { get { if(_camera == null) _camera = GetComponent<Camera>(); return _camera; } }

	/// <summary>
	/// Keyed by fingerId. It holds only touches whose Began phase passed the filters.
	/// </summary>
	public Dictionary<int, BBGestureTouch> gestures;
	BBGestureResponse onGesture;
	
	[InspectorNote("Swipe")]
	public float maxSwipeTime = 0.15F;
	public float minSwipeDistance = 100.0F;
	public float swipeFromVelocity = 1000.0f;
	/// <summary>
	/// Pixels per second implied by the swipe limits. With the defaults, 100 / 0.15 ≈ 666.7.
	/// </summary>
	public float velocity{ get{ return minSwipeDistance / maxSwipeTime; } }

    [SerializeField]
    [HideInInspector]
    List<BBGestureArc> swipeArcs = new List<BBGestureArc>();
    public List<BBGestureArcSet> swipeArcSets = new List<BBGestureArcSet>();

    public float defaultDPI = 72.0f;
    static float _dpi = -1.0f;

	[InspectorNote("Tap")]
	public float maxTapTime = 0.15F;
	public float maxTapDistance = 40.0F;

	[InspectorNote("Drag")]
	public float minDragDistance = 100.0F;
	[Label("Max. Drag Time (0 to disable)", "If the touch lasts longer than this, consider it a drag. (0 to disable)")]
	public float maxDragTime = 1.35F;
	public float minDragTime = 0.175f;



    // Debug Stuff
    public Dictionary<int, Vector3[]> debugPoints = new Dictionary<int, Vector3[]>();

    public void RemoveDebugPoint(string reference)
    {
        // Debug points are stored under the hash of their reference name, so the same name always
        // reaches the same entry.
        int id = Animator.StringToHash(reference);
        if (debugPoints.ContainsKey(id))
            debugPoints.Remove(id);
    }

    public void AddDebugPoint(string reference, Vector3 screenPoint)
    {
        AddDebugPoints(reference, screenPoint);
    }

	public void AddDebugPoints(string reference, params Vector3[] screenPoints)
	{
        // Adding under an existing name replaces that whole array of points rather than appending
        // to it.
        int id = Animator.StringToHash(reference);
        if (debugPoints.ContainsKey(id))
			debugPoints[id] = screenPoints;
		else
            debugPoints.Add(id, screenPoints);
	}
    
    void Awake()
    {
        // Overwrites the shared DPI cache, so the last instance to wake decides the DPI for all of
        // them.
        _dpi = defaultDPI;

        gestures = new Dictionary<int, BBGestureTouch>();
		Initialize();
	}

    /// <summary>
    /// Finger ids whose touches ended or were cancelled during the last Update. They are dropped at
    /// the start of the next one, so a finished touch stays readable in gestures for the rest of
    /// that frame.
    /// </summary>
    List<int> remove = new List<int>();

    void Update()
    {
        int id = -1;

        if (remove.Count > 0)
        {
            for (int i = 0; i < remove.Count; i++)
                gestures.Remove(remove[i]);
            remove.Clear();
        }

        bbTouch[] touches = UserInput.touches;
        if (touches == null)
            return;

        for (int i = 0, iMax = touches.Length; i < iMax; i++)
        {
            id = touches[i].fingerId;

            // A tracked finger gets its update first, so Up, Tap and the swipe checks fire before
            // the entry is queued for removal.
            if (gestures.ContainsKey(id))
            {
                gestures[id].Update(touches[i]);
                if (touches[i].phase == TouchPhase.Ended)
                    remove.Add(id);
                else if (touches[i].phase == TouchPhase.Canceled)
                {
                    // A cancelled touch skips the tap and swipe checks. Clear only ends any drag
                    // and reports Up.
                    gestures[id].Clear();
                    remove.Add(id);
                }
            }
            else if (touches[i].phase == TouchPhase.Began)
            {
                // GetComponents returns an empty array when no filters exist, and TrueForAll on an
                // empty array is true. In that case every new touch is tracked; otherwise every
                // filter must accept its start position.
                IGestureFilter[] filters = GetComponents<IGestureFilter>();
                if (filters == null || Array.TrueForAll(filters, new Predicate<IGestureFilter>(f => f.Filter(touches[i].position))))
                    gestures.Add(touches[i].fingerId, new BBGestureTouch(touches[i], this));
            }
        }
    }

	public void AddCallback(BBGestureResponse callback) 
	{
		// This only skips the add when the delegate is exactly this one callback. With other
		// subscribers present, the same callback can be added a second time.
		if(onGesture != callback)
			onGesture += callback;
	}

	public void RemoveCallback(BBGestureResponse callback) 
	{
		onGesture -= callback;
	}

	public void AddCallback(string name, BBGestureResponse callback) 
	{
		if(string.IsNullOrEmpty(name))
		{
			AddCallback(callback);
			return;
		}

		bool found = false;

		// With enforceUniqueRegionNames set, only the first region with this name receives the
		// callback. Otherwise every region with the name gets it.
		for(int i = 0, iMax = regions.Count; i < iMax; i++)
		{
			if(regions[i].name.Equals(name))
			{
				regions[i].AddCallback(callback);
				found = true;

				if(enforceUniqueRegionNames)
					break;
			}
		}

		if(!found)
			Debug.Log(string.Format("BBGesture.RemoveCallback: '{0}' not found in {1}", name, this.name));
	}

    public void RemoveCallback(string name, BBGestureResponse callback)
    {
        if (string.IsNullOrEmpty(name))
        {
            RemoveCallback(callback);
            return;
        }

        bool found = false;

        // Removal always visits every region with the name, whatever enforceUniqueRegionNames
        // says.
        for (int i = 0, iMax = regions.Count; i < iMax; i++)
        {
            if (regions[i].name.Equals(name))
            {
                regions[i].RemoveCallback(callback);
                found = true;
            }
        }

        if (!found)
            Debug.Log(string.Format("BBGesture.RemoveCallback: {0} not found in {1}", name, this.name));        
    }

    public void ResetInput(bool sendUpMessages)
    {
        // Clearing each touch fires DragEnd for active drags and then Up, before the dictionary is
        // emptied. Without the flag, touches are dropped silently.
        if (sendUpMessages)
        {
            foreach (KeyValuePair<int, BBGestureTouch> kv in gestures)
            {
                kv.Value.Clear();
            }
        }

        if (gestures != null)
            gestures.Clear();

        // Also resets Unity's input axes, so axis values do not carry over after the reset.
        Input.ResetInputAxes();
    }

    public void ResetInput()
    {
        ResetInput(false);
    }

    void OnGesture(BBGestureType gestureType, BBGestureTouch gestureTouch) 
	{
		// Regions are notified before the global callbacks. Each region tests the touch's down
		// position itself.
		for(int i = 0, iMax = regions.Count; i < iMax; i++)
		{
			regions[i].Execute(gestureType, gestureTouch);
		}

		if(onGesture != null)
			onGesture(gestureType, gestureTouch);
	}

	void Initialize() 
	{
        if (swipeArcSets != null)
        {
            // Works out each arc's centre and width from its weights. Arc tests depend on this
            // running first.
            for (int i = 0; i < swipeArcSets.Count; i++)
                swipeArcSets[i].Calculate();
        }
	}

	/// <summary>
	/// Tracks one finger from down to up. Every update recomputes the totals since the finger went
	/// down, then raises events that depend on the phase.
	/// </summary>
	public class BBGestureTouch 
	{
		public int fingerId;

		public Vector3 downPosition;
		public Vector3 position;
		public Vector3 deltaPosition;
        [SerializeField]
        protected Vector3 fullDelta;
        [SerializeField]
        protected float fullMagnitude;

		public Vector3 viewportDownPosition;
		public Vector3 viewportPosition;
		public Vector3 viewportDeltaPosition;
		public Vector3 viewportFullDelta;

		public float downTime;
		public float deltaTime;
		public float velocity;
		public float fullTime;

        /// <summary>
        /// fullDelta is stored in pixels. This property converts it to the unit chosen on the
        /// parent gesture.
        /// </summary>
        public Vector3 FullDelta { get { return gesture.CalcDistance(fullDelta); } }
        public float FullMagnitude { get { return gesture.CalcDistance(fullMagnitude); } }

		public TouchPhase phase;

		public BBGesture gesture;

		public float swipeAngle;
		public float swipeRadians;

        [SerializeField]
        protected float swipeDistance;

        public float SwipeDistance { get { return gesture.CalcDistance(swipeDistance); } }

        static float _maxVelocity = 0;

        float _swipeTime;
        bool _swiping;
		bool swiping { get { return _swiping;  } set { _swiping = value; } }
		bool dragging;

		/// <summary>
		/// The constructor ends by calling Update with the Began touch. That resets the swipe state
		/// and fires Down at once.
		/// </summary>
		public BBGestureTouch(bbTouch touch, BBGesture parentGesture)
		{
			fingerId = touch.fingerId;
			deltaPosition = touch.deltaPosition;
			deltaTime = touch.deltaTime;
			phase = touch.phase;
			downPosition = position = touch.position;
            fullDelta = Vector3.zero;
			downTime = Time.realtimeSinceStartup;
			gesture = parentGesture;
			
			viewportDownPosition = viewportPosition = gesture.camera.ScreenToViewportPoint(position);

            dragging = false;
			Update(touch);
		}

		public void Update(bbTouch touch)
		{
			phase = touch.phase;
			position = touch.position;
			deltaPosition = touch.deltaPosition;
			deltaTime = touch.deltaTime;
            
            // The totals are measured from the down position, so they describe the whole gesture
            // and not only this frame.
            fullDelta = position - downPosition;
            fullMagnitude = fullDelta.magnitude;

            fullTime = Time.realtimeSinceStartup - downTime;
            // Pixels per second for this frame alone. This is the value the velocity swipe test
            // compares.
            velocity = deltaPosition.magnitude / deltaTime;
            _maxVelocity = Mathf.Max(velocity, _maxVelocity);

			viewportPosition = gesture.camera.ScreenToViewportPoint(position);
			viewportDeltaPosition = gesture.camera.ScreenToViewportPoint(deltaPosition);
			viewportFullDelta = gesture.camera.ScreenToViewportPoint(fullDelta);

			if(phase == TouchPhase.Began)
			{
                _maxVelocity = 0f;
				swiping = false;
				OnDown();
			}
			else if(phase == TouchPhase.Ended)
			{
				// Determine swipe distance and angle on finger up
				if( Time.realtimeSinceStartup - downTime < gesture.maxSwipeTime
				&& FullMagnitude > gesture.minSwipeDistance)
				{
                    // Reached when the finger lifts within maxSwipeTime and has moved farther than
                    // minSwipeDistance. With the defaults this needs more than 100 units within
                    // 0.15 s. The distance is stored in pixels.
                    swipeDistance = fullMagnitude;

					Vector3 norm = fullDelta / swipeDistance;
					
					// The arccosine against up gives 0–180 degrees whichever side the swipe goes.
					// The next step uses the sign of x to unfold it into a full clockwise circle.
					swipeRadians = Mathf.Acos(Vector3.Dot(Vector3.up, norm));
					swipeAngle = swipeRadians * Mathf.Rad2Deg;
					
					// The angle is clockwise from up: up is 0, right 90, down 180, left 270. A
					// delta of (-100, 0) gives acos(0) = 90, and because x < 0 the result is 360 −
					// 90 = 270.
					if(norm.x < 0)
						swipeAngle = 360.0F - swipeAngle;
					
					OnSwipe(false);
				}

				// Determine if this is a tap
				if(Time.realtimeSinceStartup - downTime < gesture.maxTapTime 
				&& FullMagnitude < gesture.maxTapDistance)
				{
					// With the defaults, a tap needs less than 40 units of movement and a swipe
					// more than 100, so one release cannot produce both.
					OnTap();
				}

				// The order on release is swipe, tap, drag end, then Up.
				if(dragging)
				{
					OnDragEnd();
					dragging = false;
				}

				swiping = false;
				OnUp();
			}
			else if(phase == TouchPhase.Stationary)
			{
				// Hold fires on every stationary frame, not once.
				OnHold();

				if(dragging)
					OnDragHold();

			}
			else if(phase == TouchPhase.Moved)
			{
				OnMove();
				// A value of zero or less turns off swipes based on speed. Only this frame's
				// movement sets the angle and distance.
				if(gesture.swipeFromVelocity > 0.0f)
				{
					if(velocity > gesture.swipeFromVelocity)
					{
                        swipeDistance = deltaPosition.magnitude;

                        Vector3 norm = deltaPosition / swipeDistance;

						swipeRadians = Mathf.Acos(Vector3.Dot(Vector3.up, norm));
						swipeAngle = swipeRadians * Mathf.Rad2Deg;
						
						if(norm.x < 0)
							swipeAngle = 360.0F - swipeAngle;

						OnSwipe(true);
					}
					else if(swiping)
					{
						// When the speed drops below the threshold, a further velocity swipe is
						// blocked for 0.1 s. OnSwipe checks this time.
						_swipeTime = Time.realtimeSinceStartup + 0.1F;
						swiping = false;
					}
				}

				if(!dragging)
				{
                    // A drag starts once the total movement passes minDragDistance. Later moves
                    // report DragUpdate instead.
                    if(FullMagnitude > gesture.minDragDistance)
					{
						OnDragStart();
						dragging = true;
					}
				}
				else
				{
					OnDragUpdate();
				}
			}

			if(phase == TouchPhase.Moved || phase == TouchPhase.Stationary )
			{
				// A touch held for maxDragTime seconds becomes a drag even without movement. A
				// value of zero turns this off.
				if(!dragging && gesture.maxDragTime > 0 && fullTime >= gesture.maxDragTime)
				{
					OnDragStart();
					dragging = true;
				}
			}
		}

		public void Clear() 
		{
			// Forcing Ended means DragEnd, if a drag is active, and Up are reported. Tap and swipe
			// are not checked.
			phase = TouchPhase.Ended;
			fullDelta = position - downPosition;
            fullMagnitude = fullDelta.magnitude;
            fullTime = Time.realtimeSinceStartup - downTime;
            velocity = deltaPosition.magnitude / deltaTime;
            _maxVelocity = Mathf.Max(velocity, _maxVelocity);
            
			viewportPosition = gesture.camera.ScreenToViewportPoint(position);
			viewportDeltaPosition = gesture.camera.ScreenToViewportPoint(deltaPosition);
			viewportFullDelta = gesture.camera.ScreenToViewportPoint(fullDelta);

			if(phase == TouchPhase.Ended)
			{
				if(dragging)
				{
					OnDragEnd();
					dragging = false;
				}

				swiping = false;
				OnUp();
			}
		}

		void OnSwipe(bool velocityBased)
		{
            // Only one Swipe is reported while swiping stays set, and none while the cooldown time
            // lies in the future.
            if (!swiping && _swipeTime < Time.realtimeSinceStartup)
			{
				swiping = true;
				gesture.OnGesture(BBGestureType.Swipe, this);
			}
		}			

		void OnDragStart()
		{
            gesture.OnGesture(BBGestureType.DragStart, this);
		}

		void OnDragUpdate()
		{
			gesture.OnGesture(BBGestureType.DragUpdate, this);
		}

		void OnDragHold()
		{
			gesture.OnGesture(BBGestureType.DragHold, this);
		}

		void OnDragEnd()
		{
            gesture.OnGesture(BBGestureType.DragEnd, this);
		}

		void OnHold() 
		{
			gesture.OnGesture(BBGestureType.Hold, this);
		}	

		void OnMove() 
		{
			gesture.OnGesture(BBGestureType.Move, this);
		}	

		void OnDown() 
		{
			gesture.OnGesture(BBGestureType.Down, this);
		}	

		void OnUp() 
		{
			gesture.OnGesture(BBGestureType.Up, this);
		}

		void OnTap()
		{
            gesture.OnGesture(BBGestureType.Tap, this);
		}

        [System.Obsolete("Use SwipeDirectionFromAngle instead")]
        public int SwipeAngleToSegment(int numSegments)
        {
            return SwipeDirectionFromAngle(numSegments);
        }

        public int SwipeDirectionFromAngle(int numSegments)
        {
            return AngleToSegment(swipeAngle, numSegments);
        }

        [System.Obsolete("Use SwipeDirectionFromArc instead")]
        public int SwipeAngleFromArc(string arcSetName)
		{
			return SwipeDirectionFromArc(arcSetName);
		}

		public int SwipeDirectionFromArc(string arcSetName)
		{
			// The first arc set whose name matches is used. An unknown name logs an error and
			// returns -1.
			BBGestureArcSet arcSet = gesture.swipeArcSets.Find(a=>a.name == arcSetName);

			if(arcSet == null)
			{
				Debug.LogError(string.Format("Error: '{0}' is an invalid arc set in - '{1}'", arcSetName, gesture.name), gesture);
				return -1;
			}

			// Returns the index of the first arc that contains the angle, or -1 if none does.
			return arcSet.swipeArcs.FindIndex(a=>a.Test(swipeAngle));
		}

		/// <summary>
		/// Segments are centred on their boundaries' midpoints, starting with segment 0 around up.
		/// For 4 segments (90 each), an angle of 350 gives Repeat(395, 360) = 35, and 35 / 90
		/// rounds down to 0. An angle of 100 gives 145 / 90, which is 1.
		/// </summary>
		public static int AngleToSegment(float angle, int numSegments)
		{
			float seg = 360.0f/numSegments;
			return Mathf.FloorToInt(Mathf.Repeat(angle+seg*0.5f, 360.0f)/seg);
		}
	}
	
	[System.Serializable]
	public class BBGestureArc
	{
		public string name;
		public float weight;

		public float center { get; protected set; }
		public float angle { get; protected set; }
		public float start { get { return Mathf.Repeat( center - angle * 0.5f, 360.0f ); } }
		public float end { get { return Mathf.Repeat( center + angle * 0.5f, 360.0f ); } }

		public void Calculate(float total, int index, BBGestureArcSet arcSet)
		{
			// Width is this arc's share of 360 by weight. Arc 0 is centred on the set's offset,
			// and each later arc sits next to the one before. With weights 1, 1, 2 and offset 0,
			// the widths are 90, 90 and 180, and the centres are 0, 90 and 225.
			angle = (360.0f * weight ) / total;

			if(index > 0)
			{
				center = arcSet.swipeArcs[index-1].center + (arcSet.swipeArcs[index-1].angle + angle) * 0.5f;
			}
			else
			{
				center = arcSet.offset;
			}
		}

		public bool Test(float angle)
		{
			float a = Mathf.Repeat(angle, 360);

			// When the start is greater than the end, the arc crosses 0. An arc centred on 0 and
			// 90 wide runs from 315 to 45, so it matches angles at or above 315, or at or below
			// 45.
			if(start > end)
				return a >= start || a <= end;
			
			return a >= start && a <= end;
		}
	}

	[System.Serializable]
	public class BBGestureArcSet
	{
		public string name;
		public float offset;
        public List<BBGestureArc> swipeArcs = new List<BBGestureArc>();

		public void Calculate()
		{
			// The total weight must be summed before any arc is laid out, because each width is a
			// fraction of it.
			float total = 0;

			for(int i = 0; i < swipeArcs.Count; i++)
				total += swipeArcs[i].weight;

			for(int i = 0; i < swipeArcs.Count; i++)
				swipeArcs[i].Calculate(total, i, this);
		}
	}

	[System.Serializable]
	public class BBGestureRegion
	{
		public string name;
		public Rect region;
		BBGestureResponse onGesture;

		public void Execute(BBGestureType gestureType, BBGestureTouch gestureTouch)
		{
			// region is in viewport coordinates (0–1) and is tested against where the touch began.
			// A touch that starts inside keeps reaching this region after it leaves.
			if(region.Contains(gestureTouch.viewportDownPosition) && onGesture != null)
				onGesture(gestureType, gestureTouch);
		}

		public void AddCallback(BBGestureResponse callback) 
		{
			if(onGesture != callback)
				onGesture += callback;
		}

		public void RemoveCallback(BBGestureResponse callback) 
		{
			onGesture -= callback;
		}
	}
}
