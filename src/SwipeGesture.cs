using UnityEngine;
using System.Collections.Generic;
using System;

#region Swiper
/// <summary>
/// A swipe gesture listener
/// </summary>
[ExecuteInEditMode]
public class SwipeGesture : MonoBehaviour {
	/// <summary>
	/// Sends gesture information
	/// </summary>
	public delegate void GestureCallback(SwipeGestureType gestureType);
	/// <summary>
	/// Sends detailed gesture information
	/// </summary>
	public delegate void GestureFullCallback(SwipeGestureType gestureType, Vector3 inPosition, Vector3 outPosition);
	/// <summary>
	/// Send active information
	/// </summary>
	public delegate void GestureUpdateCallback(Vector3 downPosition, Vector3 currentPosition);

	// the object to receive the messages
	public GameObject target;

	// the name of the messages to send
	public string upMessage;
	public string downMessage;
	public string leftMessage;
	public string rightMessage;
	public string touchDownMessage;
	public string touchUpMessage;
	public string tapMessage;

	// if true, sends the number of fingers used
	public bool includeTouchCount;

	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	public bool useKeyboard;

	// time between down and up to decide if the swipe has occured in time
	public float maxSwipeTime = 0.5f;

	// pixel distance before a swipe is recognized
	public float swipeThreshold = 100f;

	// pixel distance before a touch is considered to be moving
	public float tapThreshold = 10f;

	/// <summary>
	/// In viewport coordinates (0 to 1), because the touch-down point is converted with
	/// ScreenToViewportPoint before testing.
	/// </summary>
	public Rect activeRect; // the active region for gestures
	public bool useFullScreen = true; // allow gestures anywhere
	public List<SwipeZone> zones; // the zones for localized actions
	/// <summary>
	/// Must be assigned whenever zones exist or useFullScreen is false, because Send dereferences
	/// it.
	/// </summary>
	public new Camera camera;

	//Vars
	Vector2 down;
	Vector2 up;
	private float downTime;
	private float upTime;
	int touchCount;
	/// <summary>
	/// Once true, no further swipe or tap is tracked until an Up clears it. This allows only one
	/// gesture per press.
	/// </summary>
	bool gestureComplete;

	//Callbacks
	public GestureCallback onGesture;
	public GestureFullCallback onGestureFull;
	public GestureUpdateCallback onGestureUpdate;

	// for debugging gesture regions
	private static Material regionMaterial;

	/// <summary>
	/// Create region material
	/// </summary>
	static void CreateRegionMaterial()
	{
		if (regionMaterial == null)
		{
			// Use a hidden solid color shader for drawing the regions.
			var shader = Shader.Find("Hidden/SolidColorShader");
			regionMaterial = new Material(shader);
			// HideAndDontSave keeps the material out of the scene and out of saves. Material
			// creation throws if the shader is not found.
			regionMaterial.hideFlags = HideFlags.HideAndDontSave;
			shader.hideFlags = HideFlags.HideAndDontSave;
		}
	}

	/// <summary>
	/// Enable this instance.
	/// </summary>
	void OnEnable()
	{
		if (target == null)
		{
			// By default messages go to this object itself.
			target = gameObject;
		}
		
		gestureComplete = false;
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		gestureComplete = false;
	}
	
	/// <summary>
	/// Gets the message for the gesture type.
	/// </summary>
	/// <returns>The message.</returns>
	/// <param name="type">Type.</param>
	string GetMessage(SwipeGestureType type)
	{
		switch (type)
		{
		case SwipeGestureType.Tap:
			return tapMessage;
		case SwipeGestureType.SwipeUp:
			return upMessage;
		case SwipeGestureType.SwipeDown:
			return downMessage;
		case SwipeGestureType.SwipeLeft:
			return leftMessage;
		case SwipeGestureType.SwipeRight:
			return rightMessage;
		case SwipeGestureType.TouchUp:
			return touchUpMessage;
		case SwipeGestureType.TouchDown:
			return touchDownMessage;
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Sends a gesture message
	/// </summary>
	/// <param name="type">type of swipe</param>
	void Send(SwipeGestureType type, int touches)
	{
		//if within a designated zone, send a message to the object
		if (useFullScreen || activeRect.Contains(camera.ScreenToViewportPoint(down)))
		{
			var msg = GetMessage(type);
			
			if (onGesture != null)
			{
				onGesture(type);
			}
			
			if (onGestureFull != null)
			{
				onGestureFull(type, down, up);
			}
			
			if (!string.IsNullOrEmpty(msg))
			{
				if (includeTouchCount)
				{
					// SendMessage passes the finger count as the single argument, so the receiver
					// needs an int parameter.
					target.SendMessage(msg, touches);
				}
				else
				{
					target.SendMessage(msg);
				}
			}
		}

		// iterate through active zones and send messages
		if(zones != null)
		{
			zones.ForEach( z => z.Execute(camera.ScreenToViewportPoint(down), type, down, up) );
		}
		// Blocks further detection until the touch ends, even if the gesture was outside every
		// region.
		gestureComplete = true;
	}

	/// <summary>
	/// Sends a gesture message
	/// </summary>
	/// <param name="type">type of swipe</param>
	void Send(SwipeGestureType type)
	{
		//if within a designated zone, send a message to the object
		if (useFullScreen || activeRect.Contains(camera.ScreenToViewportPoint(down)))
		{
			if (onGesture != null)
			{
				onGesture(type);
			}
			
			if (onGestureFull != null)
			{
				onGestureFull(type, down, up);
			}
			var msg = GetMessage(type);
			if (!string.IsNullOrEmpty(msg))
			{
				target.SendMessage(msg);
			}
		}

		// iterate through active zones and send messages
		if(zones != null)
		{
			zones.ForEach( z => z.Execute(camera.ScreenToViewportPoint(down), type, down, up) );
		}

		gestureComplete = true;
	}


	void SendTouch(SwipeGestureType type)
	{
		if (onGesture != null)
		{
			onGesture(type);
		}
		
		if (onGestureFull != null)
		{
			onGestureFull(type, down, up);
		}
		
		// iterate through active zones and send messages
		if(zones != null)
		{
			// Touch up and down events ignore activeRect and useFullScreen, and they never set
			// gestureComplete.
			zones.ForEach( z => z.Execute(camera.ScreenToViewportPoint(down), type, down, up) );
		}
		
		var msg = GetMessage(type);
		if (!string.IsNullOrEmpty(msg))
		{
			target.SendMessage(msg);
		}
	}

	/// <summary>
	/// A zone for activating gestures
	/// </summary>
	[Serializable]
	public class SwipeZone
	{
		public string name;
		public Rect activeArea;
		public GestureCallback onGesture;
		public GestureFullCallback onGestureFull;

		/// <summary>
		/// Sees if the given point lies within this region
		/// </summary>
		/// <returns>Result of the check</returns>
		/// <param name="point">Point to check</param>
		public bool Contains(Vector3 point)
		{
			return activeArea.Contains(point);
		}

		/// <summary>
		/// If the test point is contained in the zone, the action will be executed
		/// </summary>
		/// <param name="testPoint">Point to check</param>
		public void Execute(Vector3 testPoint, SwipeGestureType type, Vector3 down, Vector3 up)
		{
			if(Contains(testPoint))
			{
				if (onGesture != null)
				{
					onGesture(type);
				}
				
				if (onGestureFull != null)
				{
					onGestureFull(type, down, up);
				}
			}
			
		}

	}

	void Update()
	{
		// DETECT TOUCHES
		if(UserInput.Down()) 
		{
			down = UserInput.Position();
			SendTouch(SwipeGestureType.TouchDown);
		}

		if(UserInput.Up()) 
		{
			// TouchUp reports the release point as up. The swipe's stored up is then restored so
			// later swipe data is unchanged.
			Vector3 lastUp = up;
			up = UserInput.Position();
			SendTouch(SwipeGestureType.TouchUp);
			up = lastUp;
		}

		// Track the gesture while touches are detected
		if (!gestureComplete && UserInput.Touches() > 0) 
		{
			// Store the down position and time
			if(UserInput.Down())
			{
				down = UserInput.Position();
				downTime = Time.realtimeSinceStartup;
			}

			// Check the maximum amount of simultaneous touches
			touchCount = Mathf.Max(touchCount, UserInput.Touches());

			// Calculate the difference between the beginning and now
			var difference = (Vector2)UserInput.Position() - down;
			var length = difference.magnitude;
			// Example: swipeThreshold 100 and tapThreshold 10 give 100. A move of 60 px is neither
			// a swipe nor, on release, a tap.
			var lengthThreshold = Mathf.Max(swipeThreshold, tapThreshold);

			// Check to see if we're past the threshold and holding down or released the input
			if (length > lengthThreshold && (UserInput.Stay() || UserInput.Up())) 
			{
				//consider this data for the swipe
				up = UserInput.Position();
				upTime = Time.realtimeSinceStartup;
				// if maxSwipeTime is 0 we're doing a direction from the first input not a direction
				if(maxSwipeTime <= 0 || upTime - downTime < maxSwipeTime)
				{
					// check if the swipe was more vertical or more horizontal
					if (Mathf.Abs(difference.x) > Mathf.Abs(difference.y))
					{
						// if the horizontal distance traveled was positive, it was a right swipe
						if (difference.x > 0)
						{
							Send(SwipeGestureType.SwipeRight, touchCount);
						}
						// swipe was left otherwise
						else
						{
							Send(SwipeGestureType.SwipeLeft, touchCount);
						}
					}
					// check for vertical swipe action
					else
					{
						// if the vertical distance traveled was positive, it was an up swipe
						if (difference.y > 0)
						{
							Send(SwipeGestureType.SwipeUp, touchCount);
						}
						else
						{
							Send(SwipeGestureType.SwipeDown, touchCount);
						}
					}
				}
				else
				{
					// if the swipe wasn't in time, reset all input calculations
					gestureComplete = true;
				}
				// make sure to set touch count to 0 in case this is a multi-touch gesture
				touchCount = 0;
			} 					
			else 
			{
				// To detect a tap we need to make sure we're still in the up phase
				if (UserInput.Up()) 
				{
					// set the up vector to the tap point
					up = UserInput.Position();
					// determine if this up event is close enough to be considered a tap
					if (length < tapThreshold)
					{
						Send(SwipeGestureType.Tap);
					}
					// reset the touch count to set up for the next gesture
					touchCount = 0;
				}
				else if(onGestureUpdate != null)
				{	// no Up we're still holding the input
					onGestureUpdate(down, UserInput.Position());
				}
			}
		}

		// The Gesture is complete when we get an Up
		if (UserInput.Up()) 
		{
			// Checked last so the release frame can still finish a gesture before the flag clears
			// for the next one.
			gestureComplete = false;
		}
	}

	public void AddCallback(string name, GestureCallback callback)
	{
		bool found = false;
		// Every zone with the matching name gets the callback. zones must not be null.
		for (int i = 0; i < zones.Count; i++) 
		{
			if(zones[i].name.Equals(name))
			{
				zones[i].onGesture += callback;
				found = true;
			}
		}
		if(!found)
			Debug.LogWarning( string.Format("ADD CALLBACK: Zone '{0}' not found, check your spelling.", name) );
	}
	public void RemoveCallback(string name, GestureCallback callback)
	{
		bool found = false;
		for (int i = 0; i < zones.Count; i++) 
		{
			if(zones[i].name.Equals(name))
			{
				zones[i].onGesture -= callback;
				found = true;
			}
		}
		if(!found)
			Debug.LogWarning( string.Format("REMOVE CALLBACK: Zone '{0}' not found, check your spelling.", name) );
	}
	public void AddCallback(string name, GestureFullCallback callback)
	{
		bool found = false;
		for (int i = 0; i < zones.Count; i++) 
		{
			if(zones[i].name.Equals(name))
			{
				zones[i].onGestureFull += callback;
				found = true;
			}
		}
		if(!found)
			Debug.LogWarning( string.Format("ADD CALLBACK: Zone '{0}' not found, check your spelling.", name) );
	}
	public void RemoveCallback(string name, GestureFullCallback callback)
	{
		bool found = false;
		for (int i = 0; i < zones.Count; i++) 
		{
			if(zones[i].name.Equals(name))
			{
				zones[i].onGestureFull -= callback;
				found = true;
			}
		}
		if(!found)
			Debug.LogWarning( string.Format("REMOVE CALLBACK: Zone '{0}' not found, check your spelling.", name) );
	}

	public void AddCallback(GestureCallback callback)
	{
		onGesture += callback;
	}
	public void RemoveCallback(GestureCallback callback)
	{
		onGesture -= callback;
	}
	public void AddCallback(GestureFullCallback callback)
	{
		onGestureFull += callback;
	}
	public void RemoveCallback(GestureFullCallback callback)
	{
		onGestureFull -= callback;
	}

	/// <summary>
	/// In the case of delayed touches we need to be able to reset the touch obj
	/// </summary>
	public void ResetInput()
	{
		gestureComplete = false;
	}
}
#endregion
