/*
 * Runs one level's setup and camera intro. On enable and awake it claims the static Instance,
 * spawns the background and sets the camera's world bounds. It also drops duplicate characters
 * before handing the list to PlayerControl, and pushes the character type and auto-exit setting
 * onto each exit. On Start, a path of two or more intro points makes ShowIntro fly the camera
 * along a Catmull-Rom spline through those points with input locked. The camera then eases to its
 * tracking target, and every camera move is clamped by ConstrainCamera. The skip gesture only sets
 * SkipIntro, which the running tween and loop poll.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Type = System.Type;
using UESystem = System.Object;
using ZENRITOR;




public class LevelController : MonoBehaviour
{
	[Serializable]
	public class LevelExitPair
	{
		/// <summary>
		/// Exit object that receives the paired character type during Awake.
		/// </summary>
		public LevelExit exitObject;
		public CharacterType character;
		
		public LevelExitPair( LevelExit exit )
		{
			exitObject = exit;
		}
	}
	
	[Serializable]
	public class LevelCharacter
	{
		public JBCharacter character;
		/// <summary>
		/// Serialized alongside the character, but nothing in this class reads it.
		/// </summary>
		public int order;
		
		public LevelCharacter( JBCharacter character ) 
		{
			this.character = character;
		
		}
	}
	
	[Serializable]
	public class LevelIntroPoint
	{
		public Vector3 position;
		public BBTweenType tweenType;
		public float delay;
		public string message;
		/// <summary>
		/// World units per second along the spline segment that starts at this point; zero or less
		/// makes that segment jump instead of tween.
		/// </summary>
		public float speed = 3;
	}
	
	#region Static Variables
	/// <summary>
	/// Holds the first controller that enables or awakes; OnDisable releases it only when it is
	/// this object.
	/// </summary>
	public static LevelController Instance { get; protected set; }
	
	public bool InIntro { get; set; }
	public bool SkipIntro { get; set; }
	#endregion
	
	#region Public Variables
	[InspectorNote("Background", "")]
	
	[SerializeField] protected string backgroundPrototype = "CanyonBG";
	public 		     Vector3      backgroundOffset    = Vector3.zero;
	
	[InspectorNote("Level Exit", "")]
	public ZENRITOR.CameraController cameraFollow;
	public Bounds cameraBounds;
	
	public List<LevelCharacter> levelCharacters;
	[InspectorNote("Level Exit", "")]
	public List<LevelExitPair>  exits;
	public bool      autoExitLevel     = false;
	
	[InspectorNote("Intro", "")]
	public float cameraSpeed;
	public List<LevelIntroPoint> introCameraPath;
	
	#endregion
	
	#region Private Variables
	[SerializeField] GameObject skyboxPrototype;
	
	private BackgroundRoot backgroundRoot;
	private GameObject     backgroundGo;
	
	private bool  skippable = true;
	
	/// <summary>
	/// Time before which a second Down gesture counts as a double tap.
	/// </summary>
	private float lastTouch  = 0f;
	#endregion
	
	#region Public Methods
	/// <summary>
	/// Returns the exit of the first pair whose character matches, or null when no pair does.
	/// </summary>
	public LevelExit GetConnectedExit( CharacterType character )
	{
		foreach( var pair in exits )
		{
			if( pair.character == character )
			{
				return pair.exitObject;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Uses the same first-match test as GetConnectedExit, without returning the exit.
	/// </summary>
	public bool ConnectedToExit( CharacterType character )
	{
		foreach( var pair in exits )
		{
			if( pair.character == character )
			{
				return true;
			}
		}
		return false;
	}
	#endregion
	
	#region Messages
	void OnEnable()
	{
		if( Instance == null )
		{
			Instance = this;
		}
		
		// The object factory's backgroundPrototype is spawned under the scene's BackgroundRoot at
		// backgroundOffset.
		if( !string.IsNullOrEmpty( backgroundPrototype ) )
		{
			BackgroundRoot r = FindObjectOfType< BackgroundRoot >();
			
			if( r != null )
			{
				backgroundGo = ObjectFactory.Prefetch( backgroundPrototype ).
											 Parent( r.transform ).
											 LocalIdentity().
											 LocalPosition( backgroundOffset ).
											 Spawn();
			}
		}
		
		// If GameController has no instance yet, the bounds are assigned on the next think, which
		// assumes it exists by then.
		if( GameController.Instance != null )
		{
			GameController.Instance.cameraFollow.WorldBounds = cameraBounds;
		}
		else
		{
			Debug.LogError( "WAAAH! Race Condition" );
			BBJuice.NextThink( 0f, () => 
			{
				GameController.Instance.cameraFollow.WorldBounds = cameraBounds;
			} );
		}
	}
	
	void OnDisable()
	{
		if( Instance == this )
		{
			Instance = null;
		}	
	}
	
	void Awake()
	{
		InIntro = false;
		
		if( Instance == null )
		{
			Instance = this;
		}
		
		// Null entries are removed first, so the duplicate scan compares only real characters.
		levelCharacters.RemoveAll( c => c.character == null );
		List< JBCharacter > chars = levelCharacters.ConvertAll( c => c.character );
		
		List< int > deleteChars = new List< int >();
		
		for( int i = 0; i < chars.Count; i++ )
		{
			if( deleteChars.Contains( i ) )
				continue;
			
			for( int j = (i+1); j < chars.Count; j++ )
			{
				if( deleteChars.Contains( j ) )
					continue;
				
				if( chars[j] == chars[i] )
				{
					// deleteChars is sorted into descending order before removal, so RemoveAt
					// below never shifts an index that is still to be removed.
					deleteChars.Insert( 0, j );
				}
			}
		}
		
		// Sorting descending, e.g. [2, 5] into [5, 2], lets RemoveAt(5) run before RemoveAt(2)
		// without shifting it.
		deleteChars.Sort( ( a, b ) => b.CompareTo( a ) );
		deleteChars.ForEach( r => chars.RemoveAt( r ) );
			
		PlayerControl.SetList( chars );
		
		// The characterType setter on each exit also swaps its sprite to match.
		for( int i = 0; i < exits.Count; i++ )
		{	
			exits[i].exitObject.characterType = exits[i].character;
			exits[i].exitObject.autoExit = this.autoExitLevel;
		}
	}
	
	void Start()
	{
		// A single point gives no segment to travel, so the cinematic bars are simply turned off.
		if( introCameraPath.Count > 1 )
			StartCoroutine( ShowIntro() );
		else
			UIController.Instance.Cinematic( false );
	}
	
	/// <summary>
	/// Two Down gestures within 0.3 seconds skip the intro: the first sets the window, the second
	/// inside it sets SkipIntro.
	/// </summary>
	void SkipIntroCallback( BBGestureType type, BBGesture.BBGestureTouch touch )
	{
		if( type == BBGestureType.Down && skippable )
		{
			if( Time.time < lastTouch )
			{
				SkipIntro = true;
			}
			else
			{
				lastTouch = Time.time + 0.3f;
			}
		}
	}
	
	void DoSkipIntro(  )
	{
		SkipIntro = true;
	}
	
	/// <summary>
	/// Re-entry is ignored while an intro is running. Input stays locked and camera tracking stays
	/// off until the final ease finishes.
	/// </summary>
	IEnumerator ShowIntro()
	{
		if( InIntro )
		{
			yield break;
		}
		
		lastTouch = 0f;
		SkipIntro = false;
		InIntro = true;
		
		// Each segment is sampled into 15 pieces, hence 16 spline points.
		int splineCount = 15;
		
		PlayerControl.LockInput();
		cameraFollow.disableTracking = true;
		
		Vector3[] knots = introCameraPath.ConvertAll< Vector3 >( b => b.position ).ToArray();
		Vector3[] spline = new Vector3[ splineCount + 1 ];
		
		Vector3 pos = knots[ 0 ];
		cameraFollow.transform.position = pos;
		yield return null;
		
		// Skipping by button or double tap is offered only for a level whose intro this profile
		// has already seen.
		if( ProfileController<Profiles,Profile>.CurrentProfile.HasSeenIntro( Application.loadedLevelName ) )
		{
			UIController.Instance.Cinematic( true, false, DoSkipIntro );
			PlayerControl.Instance.gesture.AddCallback( SkipIntroCallback );
		}
		else
		{
			UIController.Instance.Cinematic( true );
		}
		
		if( introCameraPath[0].delay > 0 )
		{
			yield return new WaitForSeconds( introCameraPath[0].delay );
		}
		else
		{
			yield return null;
		}
		
		Vector3 lastPos = Vector3.zero;
		
		for( var i = 0; i < (introCameraPath.Count - 1); i++ )
		{
		
			// Rebuilds the spline for segment i only so its length can set the duration, e.g.
			// length 12 at speed 3 gives 4 seconds.
			bbPolyLineUtility.CatmullRomSplineSegment( spline, 0, i, knots, splineCount, false );
			
			float length = 0f;
			bbPolyLineUtility.Lengths( out length, spline );
			float duration = 0f;
			
			if( introCameraPath[i].speed > 0 )
				duration = length / introCameraPath[i].speed;
			else
				duration = 0f;
			
			if( duration > 0f )
			{
				// The tween stops early once SkipIntro becomes true, and it waits the next point's
				// delay before ending.
				yield return BBJuice.Juice( gameObject, ( t ) =>
				{
					if( bbPolyLineUtility.CatmullRomSplineSample( out pos, knots, i, t, false ) )
					{
						cameraFollow.transform.position = pos;
						
						lastPos = pos;
						cameraFollow.transform.position = pos;
						ConstrainCamera();
					}
				}, 
				duration,
				BBJuice.Options.Tween( introCameraPath[i].tweenType ).CancelOn( () => SkipIntro ).DelayEnd( introCameraPath[i + 1].delay ) );
			}
			else
			{
				cameraFollow.transform.position = introCameraPath[i].position;
			}
			
			if( SkipIntro )
			{
				break;
			}
		}
		
		// Finds the clamped tracking position by moving there and constraining, then puts the
		// camera back at its last intro position.
		lastPos = cameraFollow.transform.position;
		cameraFollow.transform.position = cameraFollow.TargetPosition;
		ConstrainCamera();
		
		Vector3 targetPosition = cameraFollow.transform.position;
		cameraFollow.transform.position = lastPos;
		// The camera was just set to lastPos, so the SmoothDamp velocity starts at zero.
		Vector3 vel = cameraFollow.transform.position - lastPos;
		
		// Eases until the camera is within 0.1 units of the target.
		while( (cameraFollow.transform.position - targetPosition).sqrMagnitude > 0.01f )
		{
			cameraFollow.transform.position = Vector3.SmoothDamp( cameraFollow.transform.position, targetPosition, ref vel, 0.5f );
			ConstrainCamera();
			
			yield return null;		
		}
		
		UIController.Instance.Cinematic( false, true );
		PlayerControl.Instance.gesture.RemoveCallback( SkipIntroCallback );
		
		// Marks the intro as seen so later visits offer the skip controls.
		ProfileController<Profiles,Profile>.CurrentProfile.SeenIntro( Application.loadedLevelName );
		cameraFollow.disableTracking = false;
		PlayerControl.UnlockInput();
		InIntro = false;
	}
	
	/// <summary>
	/// Keeps the view's footprint on the z = 0 plane inside cameraBounds.
	/// </summary>
	private void ConstrainCamera()
	{
		var cam = cameraFollow.GetComponent< Camera >();
		var b = cameraBounds;
		
		// Half the visible height at the camera's distance from z = 0, e.g. z = -10 and 60° field
		// of view gives about 5.77; at aspect 1.5 the half-width is about 8.66.
		var height = Mathf.Abs( cam.transform.position.z ) * Mathf.Tan( cam.fieldOfView * 0.5f * Mathf.Deg2Rad );
		var width = height * cam.aspect;
		
		// Shrinks each side by that half-extent, so a 40 by 20 bound becomes about 22.68 by 8.45
		// for the view centre.
		b.Expand( new Vector3( -width * 2, -height * 2, 0f ) );
		
		var s = b.size;
		// A view wider than the bounds leaves zero size, pinning the centre to the bounds' middle.
		s.x = Mathf.Max( 0f, s.x );
		s.y = Mathf.Max( 0f, s.y );
		s.z = Mathf.Max( 0f, s.z );
		b.size = s;
		
		var originalPosition = cam.transform.position;
		var groundPlane = new Plane( Vector3.forward, Vector3.zero );
		var ray = new Ray( originalPosition, cam.transform.forward );
		var enter = 0f;
		
		// Clamps the point where the camera looks at the plane, then re-applies the camera's
		// offset from that point, so the camera slides without changing angle or height.
		if( groundPlane.Raycast( ray, out enter ) )
		{
			var centerInWorld = ray.GetPoint( enter );
			originalPosition -= centerInWorld;
			Constrain( ref centerInWorld, b );
			cam.transform.position = centerInWorld + originalPosition;
		}
	}
	
	/// <summary>
	/// Clamps each axis of point into bounds, upper limit first, then lower.
	/// </summary>
	private void Constrain( ref Vector3 point, Bounds bounds )
	{
		var max = bounds.max;
		if ( point.x > max.x )
		{
			point.x = max.x;
		}
		if ( point.y > max.y )
		{
			point.y = max.y;
		}
		if ( point.z > max.z )
		{
			point.z = max.z;
		}
		var min = bounds.min;
		if ( point.x < min.x )
		{
			point.x = min.x;
		}
		if ( point.y < min.y )
		{
			point.y = min.y;
		}
		if ( point.z < min.z )
		{
			point.z = min.z;
		}
	}
		
	#endregion
}
