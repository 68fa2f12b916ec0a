using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Take advantage of the Input Api's to handle both MouseInput and Touch
/// </summary>
public class UserInput : MonoBehaviour
{
	// Singelton instance.
	private static UserInput instance;
	public static readonly int MaxMouseTouches = 3;


	public class Mouse
	{
		/// <summary>
		/// By default we have LeftMouse | MiddleMouse | RightMouse | 
		/// This is the built in index for mouse button
		/// </summary>
		public int mouseButton;
		public bool down;
		public Vector3 position;
		public Vector3 lastPosition;
		public Vector3 deltaPosition;
		public TouchPhase phase;
		public float deltaTime;
		private float _lastTime;

		public Mouse(int button)
		{
			mouseButton = button;
			down = false;
			position = lastPosition = Input.mousePosition;
			deltaPosition = Vector3.zero;
			touch = new bbTouch();
			_lastTime = Time.realtimeSinceStartup;
		}
		// This is how we treat a mouse click as a Touch
		public bbTouch touch { get; protected set; }

		/// <summary>
		/// Updates the mouse. We have started keeping track in our Mouse object positions and work out TouchPhases
		/// based on movement distance
		/// </summary>
		/// <param name='newPosition'>
		/// New position.
		/// </param>
		/// <param name='phase'>
		/// Phase.
		/// </param>
		public void Update(Vector3 newPosition, TouchPhase phase)
		{
			lastPosition = position;
			position = newPosition;
			// Build in methods to handle Phases
			deltaPosition = position - lastPosition;
			down = true;
			if(phase == TouchPhase.Stationary || phase == TouchPhase.Moved)
			{
				// The incoming Moved or Stationary is not trusted. Any change in position since
				// the last update counts as Moved, so a held but motionless button reports
				// Stationary.
				this.phase = deltaPosition.sqrMagnitude > 0 ? TouchPhase.Moved : TouchPhase.Stationary;
			}else if (phase == TouchPhase.Began)
			{
				this.phase = phase;
				// Began resets both positions to the press point, so the first delta is zero and
				// not a jump from the last cursor position.
				position = lastPosition = newPosition;
				deltaPosition = Vector3.zero;
			}else if (phase == TouchPhase.Ended)
			{
				this.phase = phase;
			}
			// This uses real time, so deltaTime is unaffected by Time.timeScale. It is measured
			// from the previous Update or from construction.
			deltaTime = Time.realtimeSinceStartup - _lastTime;
			_lastTime = Time.realtimeSinceStartup;
			// AsTouch refreshes the cached touch, so read it after every Update.
			AsTouch();
		}

		/// <summary>
		/// Convert the data stored in Mouse to a Touch struct. We do this as we can hook up to bbTouch
		/// more easily
		/// </summary>
		/// <returns>
		/// The touch.
		/// </returns>
		public bbTouch AsTouch()
		{
			touch = new bbTouch(this);
			return touch;
		}
	}

	public static UserInput Instance
	{
		get
		{
			if(instance == null)
			{
				// This reuses a scene instance if one exists. Otherwise it creates a GameObject
				// that carries the component.
				instance = FindObjectOfType<UserInput>();
				if(instance == null)
				{
					GameObject go = new GameObject("UserInput", new System.Type[]{typeof(UserInput)});
					instance = go.GetComponent<UserInput>();
				}
			}
			return instance;
		}
	}

	public static int Touches()
	{
		return touches.Length;
	}
	public static bool Down()
	{
		return Down (0);
	}
	public static bool Stay()
	{
		return Stay (0);
	}
	public static bool Up()
	{
		return Up (0);
	}
	public static Vector3 Position()
	{
		return Position (0);
	}
	public static Vector3 Delta()
	{
		return Delta (0);
	}

	/// <summary>
	/// A hresholding down tap
	/// </summary>
	public static bool Down(int index)
	{
		// An index at or past touchCount returns false and does not throw. A negative index is not
		// guarded here.
		return Input.touchCount <= index ? false : Input.touches[index].phase == TouchPhase.Began;
	}
	public static bool Stay(int index)
	{
		return Input.touchCount <= index ? false : Input.touches[index].phase == TouchPhase.Moved || Input.touches[index].phase == TouchPhase.Stationary;
	}
	public static bool Up(int index)
	{
		return Input.touchCount <= index ? false : Input.touches[index].phase == TouchPhase.Ended || Input.touches[index].phase == TouchPhase.Canceled;
	}
	public static Vector3 Position(int index)
	{
		// Out of range indices, including the -1 from GetTouchById, return Vector3.zero.
		return Input.touchCount <= index || index < 0 ? Vector3.zero : (Vector3)Input.touches[index].position;
	}
	public static Vector3 Delta(int index)
	{
		return Input.touchCount <= index || index < 0 ? Vector3.zero : (Vector3)Input.touches[index].deltaPosition;
	}

	/// <summary>
	/// Helper method to get the array index by touch id
	/// </summary>
	/// <returns>
	/// The touch by identifier.
	/// </returns>
	/// <param name='touchId'>
	/// Touch identifier.
	/// </param>
	private static int GetTouchById(int  touchId)
	{
		for (int i = 0; i < Input.touchCount; ++i) 
		{
			if (Input.touches [i].fingerId == touchId) 
			{
				return i;
			}
		}
		// -1 means no current touch has this finger id. Delta and Position then turn it into
		// Vector3.zero.
		return -1;
	}

	/// <summary>
	/// Checks our current input and returns the finger ids of all touches in the given phase
	/// </summary>
	/// <returns>
	/// The finger ids.
	/// </returns>
	public static List<int> GetPhaseIds(TouchPhase phase)
	{
		List<int> found = new List<int>();
		foreach (Touch touch in Input.touches)
		{
			if (touch.phase == phase)
			{
				found.Add(touch.fingerId);
			}
		}
		return found;
	}

	public static List<int> GetDownIds()
	{
		return GetPhaseIds (TouchPhase.Began);
	}

	public static List<int> GetUpIds()
	{
		return GetPhaseIds (TouchPhase.Ended);
	}
	
	public static Vector3 DeltaByID(int touchId)
	{
		int touchIndex = GetTouchById(touchId);
		// An unknown id gives -1, and Delta returns zero for it.
		return Delta(touchIndex);
	}
	public static Vector3 PositionByID(int touchId)
	{
		int touchIndex = GetTouchById(touchId);
		if (touchIndex < 0) 
		{
			return Vector3.zero;
		}
		return Input.touches [touchIndex].position;
	}

	private static bbTouch[] _touches;
	private static int _touchUpdate;
	/// <summary>
	/// Feels weird but doing a conversion to our Touch Struct but the ability to use mouse
	/// as Touch mapping really needs this to add a layer of abstraction to the Input.tocuh and mouse
	/// </summary>
	/// <value>
	/// The bb touches.
	/// </value>
	public static bbTouch[] touches
	{
		get
		{
			// When there are no touches, an empty array is returned.
			if(Input.touches.Length > 0)
			{
				// Convert Touches to wrapped struct
				_touches = new List<Touch>(Input.touches).ConvertAll( i => new bbTouch(i)).ToArray();
			}else
			{
				_touches = new bbTouch[0];
			}

			return _touches;
		}
	}

	public static bool HasTouch(int touchId)
	{
		return GetTouchById (touchId) == -1 ? false : true;
	}
}
