/*
 * Drives one level exit: its beam shape, its sprite for the character type it accepts, a short
 * camera preview, and the timed hand-off to the next level. When it starts, the camera visits the
 * matching character and then the exit before input returns. A matching character entering the
 * trigger records the time and disables tutorials. It then either advances at once, when autoExit
 * is set, or tells the character the level has ended. Update then brightens the colour cyclers
 * along _lightCurve and calls NextLevel once _exitTimer has run out. A non-matching character
 * fades them toward invalidColor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZENRITOR;

public class LevelExit : MonoBehaviour
{
	#region Public Variables
	[Range( -90.0f, 90.0f)]
	public float  angle        = 5.0f;
	[Range(   0.0f, 90.0f)]
	public float  direction    = 35.0f;
	
	[System.NonSerialized] public bool autoExit = false;
	
	public CharacterType characterType 
	{ 
		get
		{
			return _characterType;
		}
		set
		{
			_characterType = value;
			// Chooses the first sprite whose name contains the type name, ignoring case; null if
			// none does.
			characterExit.sprite = characterSprites.Find( s => s.name.ToLower().Contains( characterType.ToString().ToLower() ) );
		}
	}
	
	public Transform              orientation;
	
	public List<CycleMaterialColor> colorCyclers;
	
	public SpriteRenderer         characterExit;
	public List< Sprite >          characterSprites;
	
	[Range( 1, 3 )]
	[SerializeField] float         distance     = 1f;
	[Range( 1, 3 )]
	[SerializeField] float         width        = 1f;
	
	[Range( 0, 3 )]
	[SerializeField] float         beamHeight;
	
	[SerializeField] float         _exitTimer      = 4f;
	[SerializeField] AnimationCurve _lightCurve;
	
	[SerializeField] Transform     _beams;
	
	[System.NonSerialized] public float  cameraSpeed    = 5f;
	#endregion
	
	#region Private Variables
	private CharacterType _characterType;
	
	JBCharacter _character;
	
	private Color disableColor = new Color( 0.40f, 0.40f, 0.40f, 1f );
	private Color enableColor  = new Color( 1.00f, 1.00f, 1.00f, 1f );
	private Color invalidColor = new Color( 0.40f, 0.10f, 0.05f, 0.5f );
	
	private float _enterTime;
	#endregion
	
	#region Messages
	void OnEnable()
	{
		Validate();
		
		colorCyclers.ForEach( cc => cc.baseColor = disableColor );
	}
	#endregion
	
	void Start()
	{
		if( LevelController.Instance != null 
			&& LevelController.Instance.exits != null
			&& LevelController.Instance.exits.Count > 0 )
		{
			// Shows the sprite for the first exit pair's character, whatever type this exit holds.
			characterExit.sprite = characterSprites.Find( s => s.name.ToLower().Contains( LevelController.Instance.exits[0].character.ToString().ToLower() ) ); 
		}
		StartCoroutine( ShowLevelExit() );
	}
	
	IEnumerator ShowLevelExit()
	{
		CameraFollow follow = FindObjectOfType<CameraFollow>();
		// Nothing happens, and input is not locked, if no listed character has this exit's type or
		// there is no CameraFollow.
		JBCharacter targetCharacter = PlayerControl.characterList.Find( ( character ) => { return character.type == characterType; } );
		
		if( targetCharacter == null || follow == null )
			yield break;
		
		PlayerControl.LockInput();
		
		follow.PushTarget( targetCharacter.transform );
		follow.PushTarget( this.transform );
		
		Vector3 smooth = follow.smooth;
		Vector3 speed  = Vector3.one * cameraSpeed;
		
		bool skip = false;
		
		// A smoothing 100 times higher for 0.3 seconds makes the camera jump nearly straight to
		// the exit.
		follow.smooth = speed * 100f;
		yield return new WaitForSeconds( 0.3f );
		follow.smooth = speed;
		
		if( !skip )
		{
			// A key press in the first wait also skips the second, because skip stays set.
			yield return StartCoroutine( DelaySkip( 2, () => { skip = true; } ) );
		}
		follow.PopTarget();
		
		if( !skip )
		{
			yield return StartCoroutine( DelaySkip( 2, () => { skip = true; } ) );
		}
		follow.PopTarget();
		PlayerControl.UnlockInput();
		
		// Eases smoothing back from the preview speed to its saved value over half a second.
		BBJuice.Juice( follow, ( t ) => 
		{
			follow.smooth = bbMath.Lerp( speed, smooth, t ); 
		}, 0.5f );
	}
	
	/// <summary>
	/// Counts down wait seconds frame by frame and calls callback once if a key or user input goes
	/// down, ending early.
	/// </summary>
	IEnumerator DelaySkip( float wait, System.Action callback )
	{
		while( wait > 0f )
		{
			yield return null;
			
			if( Input.anyKeyDown || UserInput.Down() )
			{
				callback();
				break;
			}
			
			wait -= Time.deltaTime;
		}
	}
	
	#region Collision Messages
	void OnTriggerStay( Collider other )
	{	
		JBCharacter character = null;
		if( JBCharacter.GetCharacter( other, out character ) )
		{
			// Acts once per arrival: the same character staying in the trigger does not re-run
			// this.
			if( character.type == characterType && _character != character )
			{
				this._character = character;
				this._enterTime = Time.time;
				
				if( this.GetComponent<DisableTutorials>() )
				{
					this.GetComponent<DisableTutorials>().DisableTuts();
				}
				else
				{
					DisableTutorials t = this.gameObject.AddComponent<DisableTutorials>();
					t.DisableTuts();
				}
				if( autoExit )
				{
					GameController.Instance.NextLevel();
				}
				else
				{
					character.EndOfLevel();
				}
			}
			else if( _character == null )
			{
				this._character = character;
			}
		}
	}
	
	void OnTriggerExit( Collider other )
	{
		JBCharacter character = null;
		if( JBCharacter.GetCharacter( other, out character ) )
		{
			if( this._character == character )
			{
				this._character = null;
				
				Color target;
				Color previous = colorCyclers[0].baseColor;
				
				// Fades from the current colour back to the disabled grey over 0.25 seconds.
				BBJuice.Juice( this, ( t ) => 
				{ 
					target = bbMath.Lerp( previous, disableColor, t ); 
					colorCyclers.ForEach( cc => cc.baseColor = target );
				}, 0.25f, BBJuice.Options.Single( "fade" ) );
			}
		}
	}
	#endregion
	
	#region Update and Validate
	void Update()
	{
		if( !autoExit )
		{
			if( this._character != null )
			{
				if( this._character.type == this._characterType )
				{
					// Light level follows the curve at elapsed over _exitTimer, e.g. 2 of 4
					// seconds evaluates it at 0.5.
					Color target = bbMath.Lerp( disableColor, enableColor, this._lightCurve.Evaluate( ( Time.time - this._enterTime ) / this._exitTimer ) );
					
					colorCyclers.ForEach( cc => cc.baseColor = target );
					
					if( Time.time > ( _enterTime + _exitTimer ) )
					{
						// Disabling first stops Update from calling NextLevel again on later
						// frames.
						this.enabled = false;
						GameController.Instance.NextLevel();
					}
				}
				else
				{
					// Moves each cycler a fraction deltaTime/0.25 of the way toward invalidColor
					// each frame.
					colorCyclers.ForEach( cc => cc.baseColor = bbMath.Lerp( cc.baseColor, invalidColor, Time.deltaTime / 0.25f ) );	
				}
			}
		}
	}
	
	void Validate()
	{
		if( orientation != null )
		{
			// A positive angle mirrors the yaw, e.g. angle 5 and direction 35 give (0, -35, 5).
			orientation.localEulerAngles = new Vector3( 0, ( angle > 0 ) ? -direction : direction, angle );
			orientation.localPosition    = Vector3.up * beamHeight;
		}
		
		if( _beams != null )
		{
			// Width scales the beams on x and z, distance scales them on y.
			_beams.localScale = new Vector3( width, distance, width );
		}
	}
	#endregion
}
