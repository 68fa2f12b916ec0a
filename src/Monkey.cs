/*
 * A monkey character whose behaviour runs through a hierarchical state machine with locomotion,
 * swinging and climbing states. Unity callbacks and ApplyInput only store data and post signals,
 * and whichever handler the current state registered reacts to them. While in locomotion, a
 * trigger contact with a vine attaches the airborne monkey, which disables the controller, makes
 * the rigidbody kinematic and parents the body under the vine. A jump or the release context
 * action detaches it, restores physics and may launch it along the long-jump arc. The vine just
 * left cannot be grabbed again for half a second.
 */
using UnityEngine;
using ZalmeLio;

public class Monkey : JBCharacter
{
	/// <summary>
	/// The first three ids request a state change; ApplyInput and OnTriggerEnter are routed to the
	/// active state's handler.
	/// </summary>
	new public class Signal : Hsm.Signal
	{
		public static int
			Locomotion	  = ZalmeLioInternals.EventSignal.Define("Locomotion", 1),
			Swinging	  = ZalmeLioInternals.EventSignal.Define("Swinging", 1),
			Climbing	  = ZalmeLioInternals.EventSignal.Define("Climbing", 1);

		public static int
			ApplyInput	  = ZalmeLioInternals.EventSignal.Define("ApplyInput", 1),
			OnTriggerEnter   = ZalmeLioInternals.EventSignal.Define("OnTriggerEnter", 1);
	}

	[SerializeField]
	private float	  _climbSpeed = 3.0f;
	[SerializeField]
	private Transform   _swingOrigin;
	[SerializeField]
	private Transform[] _swingOrigins;
	[SerializeField]
	private AnimationCurve	  _climbCurve;
	/// <summary>
	/// Vine most recently left; OnTriggerEnterLocomotion refuses to grab it until Update clears it.
	/// </summary>
	private SwingingVine		_lastVine;
	private float		_lastVineTime;
	private SwingingVine		_currentVine;
	private Hsm		_hsm;
	private Collider		_other;
	private float		_horizontal;
	private float		_vertical;
	/// <summary>
	/// Null means no jump was requested with the latest input.
	/// </summary>
	private Vector3?		_jump;
	
	/// <summary>
	/// Acts only while on a vine and with vertical input above 0.1 in magnitude, re-attaching with
	/// the chosen origin.
	/// </summary>
	public void SwapSwingOrigin(int origin)
	{
		if (_currentVine != null && Mathf.Abs(_vertical) > 0.1f)
		{
			_swingOrigin = _swingOrigins[origin];
			_currentVine.AttachOrigin(transform, _swingOrigin);
		}		
	}
	
	/// <summary>
	/// Only swinging and climbing register a FixedUpdate handler, and only locomotion handles
	/// trigger contacts.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		_hsm = new Hsm("Monkey");
		var root = _hsm.Root;
		var locomotionState = root.CreateState("Locomotion");
		var swingingState = root.CreateState("Swinging");
		var climbingState = root.CreateState("Climbing");

		locomotionState.CreateTransition(Signal.Swinging, swingingState);
		locomotionState.CreateTransition(Signal.Climbing, climbingState);
		locomotionState.CreateTransition(Signal.ApplyInput, ApplyInputLocomotion);
		locomotionState.CreateTransition(Signal.OnTriggerEnter, OnTriggerEnterLocomotion);

		swingingState.CreateTransition(Signal.Locomotion, locomotionState);
		swingingState.CreateTransition(Signal.Climbing, climbingState);
		swingingState.CreateTransition(Signal.ApplyInput, ApplyInputSwinging);
		swingingState.CreateTransition(Hsm.Signal.FixedUpdate, FixedUpdateSwinging);

		climbingState.CreateTransition(Signal.Locomotion, locomotionState);
		climbingState.CreateTransition(Signal.Swinging, swingingState);
		climbingState.CreateTransition(Signal.ApplyInput, ApplyInputClimbing);
		climbingState.CreateTransition(Hsm.Signal.FixedUpdate, FixedUpdateClimbing);

		_hsm.Start();
	}
	
	/// <summary>
	/// Returns early when grounded, so only an airborne contact grabs a vine; buffered input is
	/// cleared so a stale jump does not detach at once.
	/// </summary>
	private void AttachToVine(SwingingVine vine)
	{
		if (controller.Grounded) return;

		_hsm.Post(Signal.Swinging);
		_currentVine = vine;
		controller.ApplyInput(new Vector3(0, 0), null);
		_horizontal = 0.0f;
		_vertical = 0.0f;
		_jump = null;
		controller.enabled = false;

		// Kinematic so physics stops moving the body while FixedUpdateSwinging places it.
		GetComponent<Rigidbody>().isKinematic = true;

		controller.animator.SetBool("swing", true);
		controller.animator.SetBool("grounded", false);
		if (_currentVine != null)
		{
			_currentVine.AttachTransform(transform, _swingOrigin);
			transform.position = _currentVine.GetBobPosition();
			transform.parent = _currentVine.origin;
			transform.rotation = controller.FlatRotation;
			BBJuice.RotateTo(gameObject, controller.FlatRotation.eulerAngles, 0.2f);

			// Each attach adds one to the monkeyvines metric, and the total is tested against a
			// target of 50.
			float achievementProgress
				= ProfileController<Profiles, Profile>.CurrentProfile.metrics.Add("monkeyvines", 1);
			
			ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement(
				"[monkeyvineswing50]", achievementProgress, 50);
		}
		UpdateContext();
	}

	/// <summary>
	/// A zero-magnitude jumpVector is a plain drop; otherwise only the sign of x picks the launch
	/// direction.
	/// </summary>
	private void DetachFromVine(Vector3 jumpVector)
	{
		_hsm.Post(Signal.Locomotion);
		controller.enabled = true;

		GetComponent<Rigidbody>().isKinematic = false;

		controller.ApplyInput(new Vector3(0, 0), null);
		_horizontal = 0.0f;
		_vertical = 0.0f;
		_jump = null;

		if (jumpVector.magnitude > 0.0f)
		{
			if (jumpVector.x == 0.0f)
			{
				// No horizontal jump input falls back to the direction the controller faces.
				jumpVector.x = controller.directionX;
			}
			Vector3 jump = longJumpArc.InitialVelocity(transform.position,
				controller.gravityScale, Mathf.Sign(jumpVector.x));
			// The arc is computed for the given direction and x is multiplied by its sign again,
			// e.g. -1 for a leftward jump.
			jump.x *= Mathf.Sign(jumpVector.x);
			GetComponent<Rigidbody>().velocity = jump;
		}

		controller.animator.SetBool("swing", false);
		if (_currentVine != null)
		{
			_currentVine.DetachTransform(transform);
		}
		_lastVine = _currentVine;
		// Sets the half-second cooldown before this vine can be grabbed again.
		_lastVineTime = Time.time + 0.5f;
		_currentVine = null;

		transform.parent = null;
		BBJuice.RotateTo(gameObject, controller.FlatRotation.eulerAngles, 0.2f);

		UpdateContext();
	}

	/// <summary>
	/// Fires on every physics step of overlap, so a vine touched while grounded can still be
	/// grabbed once airborne.
	/// </summary>
	private void OnTriggerStay(Collider other)
	{
		if (!HasBuff<BubbleBuff>())
		{
			_hsm.Post(Signal.OnTriggerEnter, other);
		}
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		_hsm.Post(Hsm.Signal.FixedUpdate);
	}

	protected override void Update()
	{
		base.Update();
		if (this._lastVine != null && this._lastVineTime < Time.time)
		{
			this._lastVine = null;
		}
	}

	public float vertical
	{
		get { return _vertical; }
	}

	/// <summary>
	/// Only stores the input; the active state's handler reads these fields when the posted signal
	/// arrives.
	/// </summary>
	override public void ApplyInput(float horizontal, float vertical, Vector3? jump)
	{
		_horizontal = horizontal;
		_vertical = vertical;
		_jump = jump;
		_hsm.Post(Signal.ApplyInput);
	}
	
	override public void ContextAction(ContextItem contextItem)
	{
		Debug.Log(contextItem.type);
		
		base.ContextAction(contextItem);
		
		if (controller.inputEnabled)
		{
			switch (contextItem.type)
			{
			case ContextType.ReleaseVine:
				DetachFromVine(Vector3.zero);
				break;
			}
		}
	}

	/// <summary>
	/// ReleaseVine is offered only while attached to a vine.
	/// </summary>
	protected override System.Collections.Generic.List<ContextItem> FilteredContextItems()
	{
		var filteredItems = base.FilteredContextItems();
		filteredItems.ForEach(delegate(ContextItem i)
		{
			if (i.type == ContextType.ReleaseVine)
			{
				i.enabled = _currentVine != null;
			}
		});

		return filteredItems;
	}

#region LOCOMOTION STATE

	private void ApplyInputLocomotion()
	{
		base.ApplyInput(_horizontal, _vertical, _jump);
	}	

	private void OnTriggerEnterLocomotion()
	{
		// Events without a Collider argument cast to null and are skipped.
		HsmEvent<Collider> evt = (_hsm.CurrentEvent as HsmEvent<Collider>);
		if (evt != null && _currentVine == null)
		{
			SwingingVine vine = null;
			if (SwingingVine.Get(evt.Arg.attachedRigidbody, out vine))
			{
				if (vine != _lastVine && _currentVine == null)
				{
					AttachToVine(vine);
				}
			}
		}
	}
	
#endregion
	
#region SWINGING STATE

	/// <summary>
	/// Any jump input ends handling here, but it detaches only with nonzero x and positive y; other
	/// jumps are swallowed.
	/// </summary>
	private void ApplyInputSwinging()
	{
		if (_jump != null)
		{
			if (!Mathf.Approximately(_jump.Value.x, 0.0f))
			{
				if (_jump.Value.y > 0.0f)
				{
					DetachFromVine(_jump.Value);
				}
			}
			return;
		}
		
		// The curve shapes the input's magnitude and the sign restores its direction: vertical
		// -0.5 with a curve value of 0.3 gives -0.3, so Traverse receives -0.9 at the default
		// speed of 3.
		float climbDirection = _climbCurve.Evaluate(Mathf.Abs(_vertical)) * Mathf.Sign(_vertical);

		if (climbDirection != 0.0f)
		{
			// Try to climb the vine
			if (_currentVine != null && !_currentVine.Traverse(climbDirection * _climbSpeed))
			{
				// A refused traverse zeroes the value so the animator shows no climbing.
				climbDirection = 0.0f;
			}

			// Send an overly cautious message. Some beat will parse it and hopefully
			// call this tutorial.
			if (climbDirection > 0.0f)
			{
				MessageTutorialAction.Send(TutorialInfo.CloseAction.ClimbUp);
			}
			else
			{
				MessageTutorialAction.Send(TutorialInfo.CloseAction.ClimbDown);
			}
		}
		
		controller.animator.SetFloat("climb", climbDirection);
	}

	private void FixedUpdateSwinging()
	{
		// Follows the vine's bob while keeping the body's current offset from the swing origin.
		transform.position = _currentVine.GetBobPosition() + (transform.position - _swingOrigin.position);
		transform.localRotation = controller.FlatRotation;
	}

#endregion

#region CLIMBING STATE

	/// <summary>
	/// The climbing state only logs the vertical input.
	/// </summary>
	private void ApplyInputClimbing()
	{
		Debug.Log(_vertical);
	}

	private void FixedUpdateClimbing()
	{
		// Pins the body directly to the bob, with no offset.
		transform.position = _currentVine.GetBobPosition();
	}

#endregion
}
