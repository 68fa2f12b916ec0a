/*
 * Drives one playable character, turning player input into controller input and jump launch
 * velocities, and reacting to the controller's grounding, jump, wall-hit and motion-blocking
 * events. JumpArc converts a height and distance into a launch velocity by sampling a parabola
 * built by Catapult. Each enabled character registers with PlayerControl. Activate and Deactivate
 * switch which character is live, toggling its walkable collider and solver iterations and pushing
 * its context items to the UI. Buff changes recompute movement and scale multipliers. OnDamage
 * marks the character dead and starts MoveToCheckpoint, which restores the constraints and gravity
 * captured in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelviVio;
using UnityEngine;

public class JBCharacter : BuffableBehaviour, IDamagable
{

	/// <summary>
	/// Describes a jump as a horizontal distance covered and a peak height; serialized so each arc
	/// can be tuned per character in the inspector.
	/// </summary>
	[Serializable]
	public class JumpArc
	{
		public float height;
		public float distance;
		
		/// <summary>
		/// Launch speed needed to rise the given height, from v = sqrt(2·h·|g·scale|), with the
		/// sign of gravityScale carried over. With gravity.y = -9.81, height 2 and scale 1 it gives
		/// sqrt(39.24) ≈ 6.26; with scale -1 it gives -6.26.
		/// </summary>
		public float CalculateJumpSpeed(float height, float gravityScale)
		{
			var gravitySign = Mathf.Sign(gravityScale);
			return Mathf.Sqrt(height*-2f*Physics.gravity.y * Mathf.Abs(gravityScale))*gravitySign;
		}
		
		/// <summary>
		/// Builds a parabola from origin through a midpoint raised height·factor to a target
		/// distance·direction away, finds its sampled peak, and derives the launch velocity from
		/// it. A zero distance or height yields no jump at all.
		/// </summary>
		public Vector3 InitialVelocity(Vector3 origin,float gravityScale, float direction, float factor)
		{
			if(distance == 0f || height == 0f)
				return Vector3.zero;
			
			// A zero direction would put target and origin at the same x, so a small positive
			// nudge keeps the parabola defined.
			if(direction == 0f)
				direction = 0.1f;
			
			var target = origin+new Vector3(distance*direction,0f,0f);
			var middle = origin+new Vector3(distance*0.5f*direction,height*factor,0f);
			
			//Calculate Parabola Variables from input
			float a,b,c;
			Catapult.CalculateParabola(out a,out b,out c,origin,target,middle);
			
			//Find the Highest Point on the Parabola
			var highest = origin;
			var sample = origin;
			// Samples the curve at steps of 0.04 along its parameter and keeps the highest point;
			// the peak is therefore approximate to that step.
			for(float i = 0f; i <= 1f; i+= 0.04f)
			{
				sample = Catapult.ParabolaSample(a,b,c,origin,target,i);
				highest = sample.y > highest.y ? sample : highest;
			}
			
			//Find Difference between Origin and Highest Point
			var diff = Mathf.Abs(highest.y-origin.y);
			
			//Calculate Time to reach 0.0 y velocity
			var t = Mathf.Sqrt(2f*diff/Mathf.Abs(gravityScale*Physics.gravity.y));
			
			
			//calculate x velocity
			var velocity = highest-origin;
			// Horizontal speed is the distance to the peak over the time to fall from it. Example:
			// with distance 4, height 2, scale 1 and the peak at (2,2), t = sqrt(4/9.81) ≈ 0.64
			// and x ≈ 3.13.
			velocity.x /= t;
			
			// The vertical part is replaced by the launch speed needed to reach the peak height,
			// so the peak height rather than the time governs the y speed.
			velocity.y = CalculateJumpSpeed(velocity.y,gravityScale);
			
			
			return velocity.Abs();
		}
		
		/// <summary>
		/// Same arc at its authored height, factor 1.
		/// </summary>
		public Vector3 InitialVelocity(Vector3 origin,float gravityScale, float direction)
		{
			return InitialVelocity(origin,gravityScale,direction,1f);
			
		}
		
		/// <summary>
		/// Gizmo preview of the arc; Gizmos calls only draw inside Unity's gizmo callbacks. It
		/// ignores factor and uses only the sign of direction.
		/// </summary>
		public void DebugDraw(Vector3 origin, float direction)
		{
			direction = Mathf.Sign(direction);
			
			var target = origin+new Vector3(direction*distance,0f,0f);
			var middle = origin+new Vector3(direction*distance*0.5f,height,0f);
			
			//Calculate Parabola Variables from input
			float a,b,c;
			Catapult.CalculateParabola(out a,out b,out c,origin,target,middle);
			
			
			
			//Draw Parabola
			Gizmos.DrawSphere(origin,0.1f);
			Gizmos.DrawSphere(target,0.1f);
			Gizmos.DrawSphere(middle,0.1f);
			
			Gizmos.color = Color.red;
			Gizmos.DrawLine(origin,target);
			
			var last = origin;
			var sample = origin;
			// Draws 100 segments, blending blue to green along the curve.
			for(float i = 0f; i < 1f; i+= 0.01f)
			{
				sample = Catapult.ParabolaSample(a,b,c,origin,target,i);
				
				Gizmos.color = Color.Lerp(Color.blue,Color.green,i);
				Gizmos.DrawLine(sample,last);
				
				last = sample;
			}
		}
	}


	[SerializeField]
	private CharacterType _type;
	public CharacterType type
	{
		get
		{
			return _type;
		}
	}
	[SerializeField]
	private PlatformControllerJB _controller;
	public PlatformControllerJB controller
	{
		get
		{
			return _controller;
		}
	}
	
	[SerializeField]
	protected Transform _currentIndicatorOrigin;
	
	[SerializeField]
	private JumpArc _jumpArc;
	public JumpArc jumpArc
	{
		get
		{
			return _jumpArc;
		}
	}
	
	[SerializeField]
	private JumpArc _longJumpArc;
	public JumpArc longJumpArc
	{
		get
		{
			return _longJumpArc;
		}
	}
	
	/// <summary>
	/// Base speed cap; OnEnable pushes it to the controller, and RecalculateBuffs rescales it by
	/// the horizontal buff multiplier.
	/// </summary>
	[SerializeField]
	private Vector3 _maxSpeed = new Vector3(10f,10f,0f);
	
	[SerializeField]
	protected float _catapultGroundingHeight = 1.25f;
	/// <summary>
	/// Scaled by the product of active ScaleBuff scales, so a buff of scale 2 doubles this height.
	/// </summary>
	public float CatapultGroundingHeight {
		get {
			return _catapultGroundingHeight*_buffScale;
		}
	}
	
	[SerializeField]
	[SoundPrototype]
	private string _landSound = string.Empty;
	
	[SerializeField]
	[SoundPrototype]
	private string _damageSound = string.Empty;
	
	[SerializeField]
	[SoundPrototype]
	private string _levelEndSound = string.Empty;
	
	[SerializeField]
	protected Transform _bubbleOrigin;

	[SerializeField]
	protected Collider _walkable;
	
	[SoundPrototype]
	[SerializeField]
	private string _ungroundedLoop = string.Empty;
	/// <summary>
	/// Looping airborne sound; created on the first ungrounding, resumed on later ones, and stopped
	/// on landing.
	/// </summary>
	private SoundFactoryHandle ungroundedHandle;
	
	[SerializeField]
	private string _pushName = "push";
	
	/// <summary>
	/// Spawned in Activate and recycled in Deactivate.
	/// </summary>
	private GameObject _indicator;
	private GameObject _bubble;
	
	
	[InspectorNote("Context","")]
	public ContextObject contextObject;
	/// <summary>
	/// Local-space offset; ContextCenter turns it into a world point.
	/// </summary>
	public Vector3 contextCenter;
	
	[SerializeField]
	private bool _debugContext = false;
	
	public float cameraDistance = -40f;
	
	[SerializeField]
	protected Transform _contextButtonOrigin;
	
	/// <summary>
	/// Can this character automatically pickup the following items.
	/// </summary>
	public List<Pickup> inventory = new List<Pickup>();
	public List<PickupItem> canPickup = new List<PickupItem>();
	/// <summary>
	/// Radius handed to each context object's IsValid when filtering context items.
	/// </summary>
	public float contextRadius = 1f;

	/// <summary>
	/// Products of every active buff's multipliers, rebuilt from 1 in RecalculateBuffs.
	/// </summary>
	private float _horizontalMovement = 1f;
	private float _verticalMovement = 1f;
	
	
	/// <summary>
	/// Product of the absolute scales of active ScaleBuffs.
	/// </summary>
	private float _buffScale = 1f;
	public float minWallKnockbackSpeed = 1f;
	public float wallKnockbackSpeed = 2f;
	
	private Checkpoint _checkpoint;
	
	/// <summary>
	/// Colliders currently touching this body, kept free of duplicates by OnCollisionEnter.
	/// </summary>
	private List<Collider> collisions = new List<Collider>();
	
	/// <summary>
	/// Object being pushed, set in OnAffectMotion and cleared by OnFreeMove or by a blocking check
	/// that finds no pushable.
	/// </summary>
	private Pushable pushable;
	private bool _dead;
	public bool dead
	{
		get
		{
			return _dead;
		}
	}

	/// <summary>
	/// Accepts either the character itself or any component on its GameObject; a null component
	/// returns false with character set to null.
	/// </summary>
	public static bool GetCharacter(Component component, out JBCharacter character)
	{
		if(component != null)
		{
			character = component as JBCharacter;
			if(character == null)
			{
				character = component.GetComponent<JBCharacter>();
			}
		}
		else
		{
			character = null;
		}
		return character != null;
	}
	
	private LevelExit _levelExit;
	public LevelExit levelExit
	{
		get
		{
			return _levelExit;
		}
		set
		{
			_levelExit = value;
		}
	}

	#region CONSTRAINTS
	/// <summary>
	/// Rigidbody constraints captured in Awake and restored by Unfreeze and respawn.
	/// </summary>
	protected RigidbodyConstraints _constraints;
	/// <summary>
	/// Controller gravity captured in Awake; used for jump arcs and restored by Unfreeze after
	/// Freeze forces gravity to 1.
	/// </summary>
	private float gravityScale = 0f;
	#endregion
	
	/// <summary>
	/// True only for the character PlayerControl currently controls.
	/// </summary>
	public bool IsActive
	{
		get {
			return PlayerControl.Instance.character == this;
		}
	}
	
	private Vector3 _originalScale = Vector3.one;
	public Vector3 OriginalScale {
		get {
			return _originalScale;
		}
	}
	public Vector3 BuffedScale {
		get {
			return _originalScale * _buffScale;
		}
	}
	
		
	[SerializeField]
	[InspectorNote("Metrics","")]
	private string groundedDistanceMetric = string.Empty;
	
	[SerializeField]
	private string airBorneDistanceMetric = string.Empty;
	
	#region UNITY_FUNCTIONS
	/// <summary>
	/// The controller must be resolved first because the gravity capture below reads it.
	/// </summary>
	protected virtual void Awake()
	{
		if(_controller == null)
			_controller = GetComponent<PlatformControllerJB>();
			
		_dead = false;
		
		// Characters start facing yaw 180.
		transform.eulerAngles = new Vector3(0f,180f,0f);
		
		_constraints = GetComponent<Rigidbody>().constraints;
		
		gravityScale = controller.gravityScale;
		
		lastPosition = transform.position;
		
		_originalScale = transform.localScale;
	}
	
	private bool _usingTrampoline = false;
	public bool usingTrampoline
	{
		get
		{
			return _usingTrampoline;
		}
		set
		{
			// Runs only on a false-to-true change, so repeated bounces while already on a
			// trampoline count once. It also blocks input briefly and restores the previous input
			// state, not a forced true, in the BBJuice.NextThink callback.
			if(!_usingTrampoline && value)
			{
				if(type == CharacterType.Elephant)
				{
					// Elephant trampoline uses feed a profile counter tested against 100 for an
					// achievement.
					float trampolines = ProfileController<Profiles,Profile>.CurrentProfile.metrics.Add("eleTrampoline",1f);
					ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[elephantmushrooms100]",trampolines,100f);
				}
				var lastInputEnabledValue = controller.inputEnabled;
				controller.inputEnabled = false;
				BBJuice.NextThink(1,delegate() {
					controller.inputEnabled = lastInputEnabledValue;
				});
			}
			_usingTrampoline = value;
		}
	}
	
	public virtual bool PoweredUp
	{
		get
		{
			return false;
		}
	}
	
	private bool grounded = false;
	/// <summary>
	/// The parameter shadows the field; the field is read first so the context is pushed only when
	/// grounding actually changes.
	/// </summary>
	private void OnGrounded(bool grounded)
	{
		bool lastGrounded = this.grounded;
		if(grounded)
		{
			// The landing sound plays only when falling faster than 5 units per second.
			if(GetComponent<Rigidbody>().velocity.y < -5f)
				SoundFactory.Prefetch(_landSound).SetPosition(transform.position,false).Play();
			
			if(ungroundedHandle != null)
				ungroundedHandle.Stop();
			
			// Landing ends any trampoline state.
			usingTrampoline = false;
		}
		else if(ungroundedHandle == null && !string.IsNullOrEmpty(_ungroundedLoop))
			ungroundedHandle = SoundFactory.Prefetch(_ungroundedLoop).SetTransform(this.transform).PlayLoop();
		else if(ungroundedHandle != null)
			ungroundedHandle.PlayLoop();
		
		if(lastGrounded != grounded)
		{
			PushContext();
		}
		this.grounded = grounded;
	}
	private void OnJump()
	{
		PushContext();
	}
	

	public void EndOfLevel()
	{
		SoundFactory.Prefetch(_levelEndSound).SetPosition(transform.position,false).Play();
	}
	
	/// <summary>
	/// Knockback applies only to grounded hits faster than minWallKnockbackSpeed. Velocity follows
	/// the hit normal tilted upward. Example: normal (-1,0,0) gives (-1,1,0) normalized times 2,
	/// about (-1.41,1.41,0).
	/// </summary>
	private void OnHitWall(float speed,RaycastHit hit)
	{
		if(speed > minWallKnockbackSpeed && controller.Grounded)
		{
			Debug.Log(speed);
			GetComponent<Rigidbody>().velocity = (hit.normal + Vector3.up).normalized * wallKnockbackSpeed;
			ObjectFactory.Prefetch("WallHitEffect",-1).Position(hit.point).LookAtVector(hit.normal).Spawn();
			
			Stun();
		}
	}
	
	private void OnFreeMove()
	{
		pushable = null;
	}
	
	private float pushHeight = 0f;
	/// <summary>
	/// Returning false lets the motion stand when the hits include a pushable or a hazard;
	/// otherwise horizontal motion is cancelled and true is returned to the controller's
	/// onAffectMotion event. Pushables are checked before hazards.
	/// </summary>
	private bool OnAffectMotion(List<RaycastHit> hits,float distance,ref Vector3 motion)
	{
		Pushable p = null;
		foreach(var hit in hits)
		{
			if(Pushable.Get(hit.collider.attachedRigidbody,out p))
			{
				// pushHeight is recorded only when a new pushable is met, so the height stays
				// fixed for the whole push.
				if(this.pushable != p)
				{
					this.pushable = p;
					
					pushHeight = this.GetComponent<Rigidbody>().position.y;
				}
				return false;
			}
		}
		pushable = null;
		
		Hazard h;
		foreach(var hit in hits)
		{
			h = null;
			if(Hazard.Get(hit.collider.attachedRigidbody,out h))
				return false;
		}
		
		motion.x = 0f;
		
		return true;
	}

	
	
	/// <summary>
	/// Each handler removed here must mirror the subscriptions in OnEnable, or the controller keeps
	/// calling a disabled character.
	/// </summary>
	private void OnDisable()
	{
		PlayerControl.Remove(this);
		
		_controller.onGrounded -= OnGrounded;
		controller.onJump -= OnJump;
		controller.onHitWall -= OnHitWall;
		
		controller.onAffectMotion -= OnAffectMotion;
		controller.onFreeMove -= OnFreeMove;
	}
	
	protected virtual void OnEnable()
	{
		PlayerControl.Add(this);
		
		// The kinematic flag is dropped briefly so the walkable body's velocity can be zeroed,
		// then it is made kinematic again.
		var attached = _walkable.GetComponent<Rigidbody>();
		if(attached != null)
		{
			attached.isKinematic = false;
			attached.velocity = Vector3.zero;
			attached.isKinematic = true;
		}
		
		_controller.onGrounded += OnGrounded;
		controller.onJump += OnJump;
		controller.onHitWall += OnHitWall;
		
		controller.onAffectMotion += OnAffectMotion;
		controller.onFreeMove += OnFreeMove;
		
		// Without a checkpoint, an inert one is made at the current transform so death always has
		// a respawn point.
		if(_checkpoint == null)
			SetCheckpoint(Checkpoint.AddInert(transform));
		
		_controller.MaxSpeed = _maxSpeed;
		
		IgnoreCollision();
		UpdateContext();
		
		//Reset Walk Anim
		controller.animator.SetLayerWeight(1,0f);
	}
	
	/// <summary>
	/// Keeps the character from colliding with its own walkable collider; it is skipped when either
	/// collider is disabled.
	/// </summary>
	private void IgnoreCollision()
	{
		if(_walkable.enabled && GetComponent<Collider>().enabled)
			Physics.IgnoreCollision(_walkable,GetComponent<Collider>());
	}


	/// <summary>
	/// Holds the character in place for scripted moves: no input, damping or surface alignment, z
	/// position and x/y rotation locked, gravity 1. "bubble", "freeze" and any extra names are
	/// added to the inherited ignoreBuffs.
	/// </summary>
	public void Freeze(params string[] ignoreBuffs)
	{
		_controller.inputEnabled = false;
		_controller.UseSurfaceAlignment = false;
		_controller.dampScale = 0f;
		GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
		controller.gravityScale = 1f;
		
		this.ignoreBuffs.Add("bubble");
		this.ignoreBuffs.Add("freeze");
		if(ignoreBuffs != null)
			for(int i = 0; i < ignoreBuffs.Length; i++)
				this.ignoreBuffs.Add(ignoreBuffs[i]);

		controller.EnableLocalColliders(false);
	}
	
	/// <summary>
	/// Reverses Freeze, restoring the constraints and gravity captured in Awake and removing the
	/// same buff names; callers should pass the same extras given to Freeze.
	/// </summary>
	public void Unfreeze(params string[] ignoreBuffs)
	{
		_controller.inputEnabled = true;
		_controller.dampScale = 1f;
		_controller.UseSurfaceAlignment = true;
		GetComponent<Rigidbody>().constraints = _constraints;
		transform.rotation = Quaternion.identity;
		
		controller.gravityScale = gravityScale;
		this.ignoreBuffs.Remove("freeze");
		this.ignoreBuffs.Remove("bubble");
		
		if(ignoreBuffs != null)
			for(int i = 0; i < ignoreBuffs.Length; i++)
				this.ignoreBuffs.Remove(ignoreBuffs[i]);
		
		
		controller.EnableLocalColliders(true);
		controller.UpdateIgnoreCollisions();
		_controller.AlignObject();
	}
	
	public void Stun()
	{
		StartCoroutine(StartStun());
	}
	
	/// <summary>
	/// Input is off and the character forced airborne for 0.3 s; afterwards input is set to true
	/// whatever it was before.
	/// </summary>
	private IEnumerator StartStun()
	{
			controller.inputEnabled = false;
			PlayerControl.ClearInput();
			controller.MakeAirborne();
			yield return new WaitForSeconds(0.3f);
			controller.inputEnabled = true;
	}
	
	public void ShowBubble()
	{
		// Only one bubble exists at a time; repeat calls only re-disable local colliders.
		if(_bubble == null)
			_bubble = ObjectFactory.Prefetch("Bubble",-1).Parent(_bubbleOrigin).LocalPosition(Vector3.zero).LocalScale(Vector3.one).Spawn();
		controller.EnableLocalColliders(false);
	}
	
	public void HideBubble()
	{
		if(_bubble != null)
		{
			ObjectFactory.Recycle(_bubble);
			_bubble = null;
		}
		controller.EnableLocalColliders(true);
	}
	
	/// <summary>
	/// A jump with a nonzero x uses the long arc in the sign of x; otherwise the short arc uses the
	/// controller's facing. Airborne jumps report a double jump to the tutorial.
	/// </summary>
	public virtual void ApplyInput(float horizontal,float vertical,Vector3? jump)
	{
		if(jump.HasValue)
		{
			var jump_impluse = Vector3.zero;
			if(jump.Value.x != 0f)
			{
				if(grounded)
				{
					MessageTutorialAction.Send((jump.Value.x > 0f)?TutorialInfo.CloseAction.LeapRight:TutorialInfo.CloseAction.LeapLeft);
				}
				else
				{
					MessageTutorialAction.Send(TutorialInfo.CloseAction.DoubleJump);
				}
				jump_impluse = _longJumpArc.InitialVelocity(transform.position,gravityScale,Mathf.Sign(jump.Value.x));
			}
			else
			{
				if(grounded)
				{
					MessageTutorialAction.Send(TutorialInfo.CloseAction.VerticalJump);
				}
				else
				{
					MessageTutorialAction.Send(TutorialInfo.CloseAction.DoubleJump);
				}
				// directionX may be zero here, in which case InitialVelocity substitutes 0.1.
				jump_impluse = _jumpArc.InitialVelocity(transform.position,gravityScale,controller.directionX);
			}
			
			controller.JumpVelocity = jump_impluse;
		}
		
		// Per-species distance metrics are added on every call, measured from the controller's
		// last grounded, last or last airborne position, and tested against achievement
		// thresholds.
		float distance = 0f, total = 0f;
		
		switch(type)
		{
			case CharacterType.BabyOstrich:
			if(controller.Grounded)
			{
				distance = (transform.position-controller.lastGroundedPosition).magnitude;
			total = ProfileController<Profiles,Profile>.CurrentProfile.metrics.Add("bowalk",distance);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkbabyostrich100]",total,100f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkbabyostrich500]",total,500f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkbabyostrich1000]",total,1000f);
			}
			break;
			case CharacterType.Elephant:
			if(controller.Grounded)
			{
				distance = (transform.position-controller.lastGroundedPosition).magnitude;
			total = ProfileController<Profiles,Profile>.CurrentProfile.metrics.Add("elewalk",distance);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkelephant100]",total,100f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkelephant500]",total,500f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkelephant1000]",total,1000f);
			}
			if(this.HasBuff<BubbleBuff>())
			{
				distance = (transform.position-controller.lastPosition).magnitude;
			total = ProfileController<Profiles,Profile>.CurrentProfile.metrics.Add("elebubble",distance);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[operationdumbo100]",total,100f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[operationdumbo500]",total,500f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[operationdumbo1000]",total,1000f);
			}
			break;
			// Fireflies count airborne distance, with thresholds of 500, 1000 and 5000.
			case CharacterType.Firefly:
			if(!controller.Grounded)
			{
				distance = (transform.position-controller.lastAirbornePosition).magnitude;
			total = ProfileController<Profiles,Profile>.CurrentProfile.metrics.Add("fffly",distance);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[flyfirefly500]",total,500f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[flyfirefly1000]",total,1000f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[flyfirefly5000]",total,5000f);
			}
			break;
			case CharacterType.Frog:
			if(controller.Grounded)
			{
				distance = (transform.position-controller.lastGroundedPosition).magnitude;
			total = ProfileController<Profiles,Profile>.CurrentProfile.metrics.Add("frogwalk",distance);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkfrog100]",total,100f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkfrog500]",total,500f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkfrog1000]",total,1000f);
			}
			break;
			case CharacterType.Giraffe:
			if(controller.Grounded)
			{
				distance = (transform.position-controller.lastGroundedPosition).magnitude;
			total = ProfileController<Profiles,Profile>.CurrentProfile.metrics.Add("girwalk",distance);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkgiraffe100]",total,100f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkgiraffe500]",total,500f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkgiraffe1000]",total,1000f);
			}
			break;
			case CharacterType.Monkey:
			if(controller.Grounded)
			{
				distance = (transform.position-controller.lastGroundedPosition).magnitude;
			total = ProfileController<Profiles,Profile>.CurrentProfile.metrics.Add("monwalk",distance);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkmonkey100]",total,100f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkmonkey500]",total,500f);
			ProfileController<Profiles,Profile>.CurrentProfile.TestAchievement("[walkmonkey1000]",total,1000f);
			}
			break;
		}
		
		// A 0.25 dead zone keeps small stick drift from closing tutorial steps.
		if(horizontal > 0.25f)
		{
			MessageTutorialAction.Send(TutorialInfo.CloseAction.MoveRight);
		}
		if(horizontal < -0.25f)
		{
			MessageTutorialAction.Send(TutorialInfo.CloseAction.MoveLeft);
		}
		// Fly-up and fly-down tutorial steps apply only while the controller has no gravity.
		if(controller.gravityScale == 0f)
		{
			if(vertical > 0.25f)
			{
				MessageTutorialAction.Send(TutorialInfo.CloseAction.FlyUp);
			}
			if(vertical < -0.25f)
			{
				MessageTutorialAction.Send(TutorialInfo.CloseAction.FlyDown);
			}
		}

		_controller.ApplyInput(new Vector3(horizontal,vertical),jump);
	}
	
	/// <summary>
	/// Marks this character as the one being played: spawns the indicator, looks up the level exit
	/// once, disables the walkable collider and raises solver iterations tenfold.
	/// </summary>
	public virtual void Activate()
	{
		_indicator = ObjectFactory.Prefetch("CurrentIndicator",-1).Parent(_currentIndicatorOrigin).LocalPosition(Vector3.zero).LocalScale(Vector3.one).LocalRotation(Quaternion.identity).Spawn();
		
		if(levelExit == null && LevelController.Instance != null)
		{
			levelExit = LevelController.Instance.GetConnectedExit(type);
		}
		
		_walkable.enabled = false;
		controller.UpdateIgnoreCollisions();
		GetComponent<Rigidbody>().solverIterationCount = Physics.solverIterationCount*10;
		
		PushContext();
	}
	
	/// <summary>
	/// Only the active character's items reach the UI, so inactive characters can call this freely.
	/// </summary>
	public void PushContext()
	{
		if(UIController.Instance != null && IsActive){
			UIController.Instance.PushContext(FilteredContextItems());
		}
	}
	
	/// <summary>
	/// Copies the cached item list and sets each item's enabled flag from its context object's
	/// IsValid check; a null cache yields an empty list.
	/// </summary>
	protected virtual List<ContextItem> FilteredContextItems()
	{
		List<ContextItem> filteredItems = null;
		if(contextItems == null)
		{
			filteredItems = new List<ContextItem>();
		}
		else
		{
			filteredItems = new List<ContextItem>(contextItems);
		}
		
		filteredItems.ForEach(delegate(ContextItem i) {
			i.enabled = i.contextObject.IsValid(this,contextRadius);
		});
		return filteredItems;
	}
	
	/// <summary>
	/// Undoes Activate; ApplyInput with zeros and no jump stops the controller from keeping the
	/// last input.
	/// </summary>
	public virtual void Deactivate()
	{
		ObjectFactory.Recycle(_indicator);
		GetComponent<Rigidbody>().solverIterationCount = Physics.solverIterationCount;
		
		_walkable.enabled = true;
		controller.UpdateIgnoreCollisions();
		ApplyInput(0f,0f,null);
		
		PushContext();
	}
	
	/// <summary>
	/// Ignored when dead or when the checkpoint is unchanged; the old checkpoint is detached first.
	/// The argument must not be null.
	/// </summary>
	public void SetCheckpoint(Checkpoint checkpoint)
	{
		if(this._checkpoint != checkpoint && !_dead)
		{
			if(this._checkpoint != null)
				_checkpoint.RemoveCharacter(this);
			
			this._checkpoint = checkpoint;
			this._checkpoint.AddCharacter(this);
		}
	}
	
	/// <summary>
	/// Only item types listed in canPickup are accepted; a pickup already held still returns true
	/// but is not added twice.
	/// </summary>
	public bool ApplyPickup(Pickup pickup)
	{
		if(canPickup.Contains(pickup.type))
		{
			if(!inventory.Contains(pickup))
				inventory.Add(pickup);
			return true;
		}
		return false;
	}
	
	public bool HasPickup(PickupItem item)
	{
		Pickup pickup = inventory.Find(delegate(Pickup i) {
			return i.type == item;
		});
		return pickup != null;
	}
	
	/// <summary>
	/// Removes the first held pickup of that type and returns it through ReturnPickup; unknown
	/// types do nothing.
	/// </summary>
	public void UsePickup(PickupItem item)
	{
		Pickup pickup = inventory.Find(delegate(Pickup i) {
			return i.type == item;
		});
		if(pickup != null)
		{
			inventory.RemoveAll(delegate(Pickup i) {
				return i == pickup;
			});
			pickup.ReturnPickup(this);
		}
	}
	
	/// <summary>
	/// Each held pickup is returned before the list is emptied.
	/// </summary>
	public void ClearPickups()
	{
		for(int i = 0; i < inventory.Count; i++)
		{
			inventory[i].ReturnPickup(this);
		}
		inventory.Clear();
	}
	
	public virtual void ContextAction(ContextItem contextObject)
	{
		MessageTutorialAction.Send(TutorialInfo.CloseAction.Context);
	}
	
	public virtual void ContextAction(Vector3 position)
	{
		
	}
	
	private List<ContextItem> contextItems;
	/// <summary>
	/// Rebuilds the cached items from the context objects found for this character, each typed for
	/// this character's type, then pushes them.
	/// </summary>
	public void UpdateContext()
	{
		contextItems = ContextObject.GetContextObjects(this).ConvertAll<ContextItem>(delegate(ContextObject c) {
			return new ContextItem(){contextObject=c,character=this,type=c.GetType(type)};
		});
		PushContext();
	}
	
	public Vector3 ContextCenter {
		get {
			return transform.TransformPoint(contextCenter);
		}
	}
	
	public virtual Transform contextButtonOrigin {
		get {
			return _contextButtonOrigin;
		}
	}

	/// <summary>
	/// Buff totals are recomputed before the context push and the collision refresh.
	/// </summary>
	protected override void OnAddBuff ()
	{
		base.OnAddBuff ();
		RecalculateBuffs();
		PushContext();
		
		controller.UpdateIgnoreCollisions();
	}
	
	protected override void OnRemoveBuff ()
	{
		base.OnRemoveBuff ();
		RecalculateBuffs();
		PushContext();
		
		controller.UpdateIgnoreCollisions();
	}
	
	/// <summary>
	/// Example: buffs with horizontal factors 0.5 and 0.8 give 0.4, so a max speed of (10,10,0)
	/// becomes (4,4,0).
	/// </summary>
	private void RecalculateBuffs()
	{
		List<Buff> buffs = BuffList;
		_horizontalMovement = 1f;
		_verticalMovement = 1f;
		_buffScale = 1f;
		for(int i = 0; i < buffs.Count; i++)
		{
			_horizontalMovement *= buffs[i].HorizontalMovement;
			_verticalMovement *= buffs[i].VerticalMovement;
			if(buffs[i] is ScaleBuff)
				_buffScale *= Mathf.Abs((buffs[i] as ScaleBuff).Scale);
		}
		
		_controller.MaxSpeed = _maxSpeed*_horizontalMovement;
		
		
		IgnoreCollision();
	}
	#endregion
	
	protected virtual void OnRespawn()
	{
		
	}
	/// <summary>
	/// Respawn sequence of about 1 s. If the camera follows this character it pans to the
	/// checkpoint and back, otherwise it waits the same 0.5 s.
	/// </summary>
	private IEnumerator MoveToCheckpoint()
	{
		if(GameController.Instance.cameraFollow.FollowTarget == transform)
		{
			yield return new WaitForSeconds(0.25f);
			
			GameController.Instance.cameraFollow.FollowTarget = _checkpoint.transform;
		
			yield return new WaitForSeconds(0.25f);
			
			GameController.Instance.cameraFollow.FollowTarget = transform;
		}
		else
		{
			yield return new WaitForSeconds(0.5f);
		}
		
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		
		// Input is enabled only long enough to push a zero input to the controller, then disabled
		// again until the end.
		controller.inputEnabled = true;
		controller.ApplyInput(Vector3.zero,null);
		controller.inputEnabled = false;
		
		// Waits one frame after the stop before teleporting.
		yield return null;
		
		// Resets buffs, constraints, position and rotation, then clears the dead flags before
		// OnRespawn runs.
		RemoveAllBuffs();
		GetComponent<Rigidbody>().constraints = _constraints;
		transform.position = _checkpoint.origin.position;
		transform.rotation = Quaternion.identity;

		_dead = false;
		controller.SetDead(false);
		OnRespawn();
		
		controller.ResetDirectionX();
		
		yield return new WaitForSeconds(0.5f);
		controller.inputEnabled = true;
	}
	
	private Vector3 lastPosition;
	
	/// <summary>
	/// Accumulates distance travelled each frame into grounded or airborne totals, using
	/// lastPosition from the previous frame.
	/// </summary>
	protected override void Update ()
	{
		base.Update ();
		
		// Pitch rises from 1 toward 1.5 as speed goes from 0 to 3.
		if(ungroundedHandle != null)
			ungroundedHandle.SetPitch(bbMath.Lerp(1f,1.5f,GetComponent<Rigidbody>().velocity.magnitude/3f));
		
		if(controller.Grounded)
		{
			groundedDistance += (transform.position-lastPosition).magnitude;
			LogGroundedDistance();
		}
		else
		{
			airBorneDistance += (transform.position-lastPosition).magnitude;
			LogAirBorneDistance();
		}
		
		lastPosition = transform.position;
	}
	
	private float groundedDistance = 0f;
	/// <summary>
	/// The total is flushed to the profile once it exceeds 10 units; with no metric name it keeps
	/// growing and is never reset.
	/// </summary>
	private void LogGroundedDistance()
	{
		if(groundedDistance > 10f && !string.IsNullOrEmpty(groundedDistanceMetric))
		{
			ProfileController<Profiles,Profile>.CurrentProfile.metrics.Add(groundedDistanceMetric,groundedDistance);
			groundedDistance = 0f;
		}
	}
	
	private float airBorneDistance = 0f;
	private void LogAirBorneDistance()
	{
		if(airBorneDistance > 10f && !string.IsNullOrEmpty(airBorneDistanceMetric))
		{
			ProfileController<Profiles,Profile>.CurrentProfile.metrics.Add(airBorneDistanceMetric,airBorneDistance);
			airBorneDistance = 0f;
		}
	}
	
	/// <summary>
	/// The walkable body follows the character each physics step, with its velocity zeroed through
	/// the same kinematic toggle as in OnEnable.
	/// </summary>
	protected virtual void FixedUpdate()
	{
		_walkable.GetComponent<Rigidbody>().MovePosition(transform.position);
		_walkable.GetComponent<Rigidbody>().MoveRotation(transform.rotation);
		
		_walkable.GetComponent<Rigidbody>().isKinematic = false;
		_walkable.GetComponent<Rigidbody>().velocity = Vector3.zero;
		_walkable.GetComponent<Rigidbody>().isKinematic = true;
		
		if(pushable != null)
		{
			// Elephants notify the pushable on every physics step while pushing, whether or not
			// they move.
			if(type == CharacterType.Elephant)
				pushable.ElephantPushed();
			
			if(controller.directionX != 0f)
			{
				// While moving against a pushable, grounded vertical velocity is removed. Airborne
				// characters that can move vertically are held at the height recorded when the
				// push began.
				if(controller.Grounded)
				{
					var vel = GetComponent<Rigidbody>().velocity;
					vel.y = 0f;
					GetComponent<Rigidbody>().velocity = vel;
				}
				else if(controller.MaxSpeed.y != 0f)
				{
					var pos = GetComponent<Rigidbody>().position;
					pos.y = pushHeight;
					GetComponent<Rigidbody>().position = pos;
				}
				
				_controller.animator.SetBool(_pushName,true);
			}
		}
		else
		{
			_controller.animator.SetBool(_pushName,false);
		}
	}
	
	/// <summary>
	/// Records each newly touched collider once.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		foreach(var contact in collision.contacts)
		if(!collisions.Contains(contact.otherCollider))
		{
			collisions.Add(contact.otherCollider);
			
			//To Stop Player Getting Stuck inside of walls.
			if(this.pushable == null && pushable != null)
			{
				
				{
					GetComponent<Rigidbody>().velocity *= 0f;
				}
			}
		}
	}
	
	/// <summary>
	/// Removes the exited collider and every contact collider, in case several exits arrive in one
	/// event.
	/// </summary>
	private void OnCollisionExit(Collision collision)
	{
		//Set irregular collisions to 0 just incase they used OnCollisionEnter when they exited multiple objects at once.
		collisions.RemoveAll(delegate(Collider c) {
			return c == collision.collider;
		});
		
		foreach(var contact in collision.contacts)
		{
			collisions.RemoveAll(delegate(Collider c) {
				return c == contact.otherCollider;
			});
		}
	}
	
	private IEnumerator StopPush(RetroRoutine routine)
	{
		if(pushable == null)
		{
			_controller.animator.SetBool(_pushName,false);
		}
		yield break;
	}
	
	#region ACTIONS
	/// <summary>
	/// Runs once per life: the dead flag blocks repeated hits until respawn. The hazard is unused,
	/// and Kill passes null.
	/// </summary>
	public virtual void OnDamage(Hazard hazard)
	{
		if(_dead)
			return;
		
		_dead = true;
		// Buffs and pickups are dropped, with pickups returned, before the death launch.
		RemoveAllBuffs();
		ClearPickups();
		
		SoundFactory.Prefetch("damageImpact").SetPosition(transform.position,false).Play();
		
		controller.inputEnabled = false;
		controller.SetDead(true);
		
		
		// Constraints are removed so the body tumbles, launched up and toward -z with a random
		// spin.
		GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
		GetComponent<Rigidbody>().velocity = new Vector3(0f,10f,-10f);
		GetComponent<Rigidbody>().angularVelocity = UnityEngine.Random.onUnitSphere*180f;
		
		SoundFactory.Prefetch(_damageSound).SetPosition(transform.position,false).Play();
		
		// Sends a GameAnalytics design event naming the level and character type.
		GA.API.Design.NewEvent(string.Format("Death:Level:{0}:{1}",Application.loadedLevelName,type));
		
		// Without a checkpoint the character stays dead.
		if(_checkpoint != null)
			StartCoroutine(MoveToCheckpoint());
	}
	
	/// <summary>
	/// Flushes only totals already over 10 units.
	/// </summary>
	public void OnLevelComplete()
	{
		LogAirBorneDistance();
		LogGroundedDistance();
	}
	
	/// <summary>
	/// Passes "bubble" to RemoveAllBuffs when launched.
	/// </summary>
	public virtual void OnLaunched()
	{
		RemoveAllBuffs("bubble");
	}
	
	public virtual void OnLaunchEnd()
	{
		
	}
	
	#endregion
	
	/// <summary>
	/// Goes through OnDamage, so overrides must accept a null hazard.
	/// </summary>
	public void Kill()
	{
		OnDamage(null);
	}
}
