/*
 * Runs a playable character that can curl up inside a nearby watermelon and roll, or spit
 * watermelon seeds at a target. Trigger callbacks record which watermelon is in reach and which
 * uncurl blockers overlap it. ContextAction flips the curl flag, and ValidateCurl then applies
 * that flag to the colliders, renderers, rigidbody constraints, grounding values and buff
 * immunity. FilteredContextItems decides which actions are offered. Every place in this class that
 * sets IsCurled calls ValidateCurl right after it, because the setter itself only swaps the sound
 * components.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BabyOstrich : JBCharacter 
{
	[SerializeField]
	private Transform 		_closedContextButtonOrigin;		
	[SerializeField]
	private Transform		_spitOrigin;
	[SerializeField]
	private Collider[] 		_rollingColliders;
	[SerializeField]
	private Collider[]		_openColliders;
	[SerializeField]
	private SphereCollider	_rollingCollider;
	[SerializeField]
	private Renderer		_openRenderer;
	[SerializeField]
	private GameObject		_openGraphic;
	[SerializeField]
	private GameObject		_curledRenderer;
	[SerializeField]
	private ParticleSource	_chunks;
	[SerializeField]
	private ParticleSource	_spray;
	[SerializeField]
	private AnimationSounds	_animationSounds;
	[SerializeField]
	private RollingSounds	_rollingSounds;

	/// <summary>
	/// Holds the uncurl blockers whose triggers currently overlap the character. OnTriggerEnter
	/// skips duplicates. While the list is non-empty, ExitWatermelon is refused and not offered.
	/// </summary>
	private List<BlockBabyOstrichUncurl>	_uncurlBlocker = new List<BlockBabyOstrichUncurl>();
	private bool 			_isCurled;
	/// <summary>
	/// Captured in Awake so that uncurling can put the indicator back after curling zeroed its
	/// position.
	/// </summary>
	private Vector3			_indicatorPosition;
	/// <summary>
	/// Original grounded test height. Curling replaces it with the negative rolling radius, and
	/// both uncurling and OnRespawn restore it.
	/// </summary>
	private float			_groundedTestHeight;
	/// <summary>
	/// Last watermelon seen by OnTriggerStay while open. Curling snaps into it, and uncurling hands
	/// it back through Return and then clears it.
	/// </summary>
	private Watermelon		_watermelon;
	private ContextItem		_exitWatermelon;		

	public override Transform contextButtonOrigin { get { return _isCurled ? _closedContextButtonOrigin : _contextButtonOrigin; } }
	public bool IsCurled
	{
		get { return _isCurled; }
		set 
		{ 
			_isCurled = value; 
			_animationSounds.enabled = !_isCurled;
			_rollingSounds.enabled = _isCurled;
		}
	}
	public override bool PoweredUp { get { return HasPickup(PickupItem.WatermelonSeed) || _isCurled; } }
	public bool blocked { get { return _uncurlBlocker.Count > 0; } }
	/// <summary>
	/// Built lazily on first use and then reused, so each call adds the same instance. It keeps the
	/// contextObject from the moment it was built.
	/// </summary>
	private ContextItem exitWatermelon
	{ get { return _exitWatermelon == null ? _exitWatermelon = new ContextItem() { type = ContextType.ExitWatermelon, character = this, contextObject = contextObject } : _exitWatermelon; } }

	protected override void Awake ()
	{
		base.Awake ();
		IsCurled = false;
		_exitWatermelon = null;
		_indicatorPosition = _currentIndicatorOrigin.localPosition;
		_groundedTestHeight = controller.groundedTestHeight;
		_chunks.emissionEnabled = false;
		_spray.emissionEnabled = false;
		// With _isCurled false this runs the open branch, which also lifts the transform 0.3
		// units.
		ValidateCurl();
	}

	public override void ContextAction (ContextItem contextItem)
	{
		base.ContextAction (contextItem);
		// The whole switch is the body of this if, so no action runs while input is disabled.
		if(controller.inputEnabled)
		switch(contextItem.type)
		{
		case ContextType.Collect:
			Pickup pickup = null;
			if(Pickup.Get(contextItem.contextObject, out pickup))
				pickup.CollectPickup(this);
			break;
		// Entering adds 1 to the "boWmelon" metric and tests the total against 25. If _watermelon
		// is null the character still curls, but without snapping to a melon.
		case ContextType.EnterWatermelon:
			if(!_isCurled)
			{
				IsCurled = true;
				ValidateCurl();
				float melons = ProfileController<Profiles, Profile>.CurrentProfile.metrics.Add("boWmelon", 1);
				ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[babyostrichwatermelon25]", melons, 25f);
			}
			break;
		case ContextType.ExitWatermelon:
			if(!blocked && _isCurled)
			{
				IsCurled = false;
				ValidateCurl();
			}
			break;
		// Needs at least one seed and no BubbleBuff. The coroutine aims at the context object's
		// position.
		case ContextType.SpitSeed:
			if(!this.HasBuff<BubbleBuff>() && HasPickup(PickupItem.WatermelonSeed))
				StartCoroutine(ShootSeed(contextItem.contextObject.transform.position));
			break;
		}
	}

	protected override List<ContextItem> FilteredContextItems ()
	{
		List<ContextItem> list = base.FilteredContextItems();
		list.ForEach(i =>
		{
			if(i.type == ContextType.SpitSeed)
			{
				if(i.enabled && !_isCurled && !this.HasBuff<BubbleBuff>() && HasPickup(PickupItem.WatermelonSeed) && i.ContextCharacter != this)
					i.enabled = true;
				else i.enabled = false;
			}
			else if(i.type == ContextType.EnterWatermelon)
				i.enabled = i.enabled && !_isCurled && _watermelon != null;
			else if(i.type == ContextType.Collect)
				i.enabled = i.enabled && !this.HasBuff<BubbleBuff>() && i.ContextCharacter != this;
		});
		// The first enabled Collect or EnterWatermelon item wins, and every other item, SpitSeed
		// included, is disabled. For example, [SpitSeed on, Collect on] leaves only Collect on.
		ContextItem selectedPickup = list.Find(i => (i.type == ContextType.Collect || i.type == ContextType.EnterWatermelon) && i.enabled);
		if(selectedPickup != null)
		{
			list.ForEach(i => i.enabled = i == selectedPickup);
		}
		// The exit item is appended after the exclusive pass so that pass cannot switch it off.
		if(_isCurled && !blocked)
		{
			list.Add(exitWatermelon);
			exitWatermelon.enabled = true;
		}
		// While ShootSeed has input disabled, this turns every item off.
		list.ForEach(i => i.enabled = i.enabled && controller.inputEnabled);
		return list;
	}

	/// <summary>
	/// Uncurls first so the base damage handling runs on the open form. The base call is deferred
	/// through NextThink.
	/// </summary>
	public override void OnDamage (Hazard hazard)
	{
		IsCurled = false;
		ValidateCurl();
		BBJuice.NextThink(1, () => {
			base.OnDamage(hazard);
		});
	}

	IEnumerator ShootSeed(Vector3 position)
	{
		controller.inputEnabled = false;
		PushContext();
		// Mathf.Sign returns 1 for zero, so a target straight above counts as facing right.
		float dir = Mathf.Sign(position.x - _spitOrigin.position.x);
		if(dir != controller.directionX)
		{
			controller.directionX = dir;
			yield return new WaitForSeconds(0.1f);
		}
		controller.animator.SetBool("shoot", true);
		controller.animator.SetFloat("shootAngle", Vector3.Angle(Vector3.up, position - _spitOrigin.position));
		yield return new WaitForSeconds(0.1f);
		float spits = ProfileController<Profiles, Profile>.CurrentProfile.metrics.Add("boSpit", 1);
		ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[babyostrichpips50]", spits, 50f);

		// The seed ignores this character's colliders and flies at a fixed 10 units per second
		// toward the target, whatever the distance.
		Rigidbody body = ObjectFactory.Prefetch("WatermelonSeed").Parent().Position(_spitOrigin.position).Spawn().Action<WatermelonSeed>(w => w.IgnoreColliders(gameObject)).GetComponent<Rigidbody>();
		Debug.DrawRay(_spitOrigin.position, (position - _spitOrigin.position).normalized * 10, Color.yellow, 5);
		Debug.DrawLine(_spitOrigin.position, position, Color.blue, 5);
		body.velocity = (position - _spitOrigin.position).normalized * 10;
		UsePickup(PickupItem.WatermelonSeed);
		yield return new WaitForSeconds(0.1f);
		controller.animator.SetBool("shoot", false);
		yield return new WaitForSeconds(0.1f);
		controller.inputEnabled = true;
		PushContext();
	}
	
	private void ValidateCurl()
	{
		for(int i = 0; i < _rollingColliders.Length; ++i)
			_rollingColliders[i].enabled = _isCurled;
		for(int i = 0; i < _openColliders.Length; ++i)
			_openColliders[i].enabled = !_isCurled;
		// The controller has to refresh its ignored collisions after the enabled colliders change.
		controller.UpdateIgnoreCollisions();
		_openRenderer.enabled = !_isCurled;
		_curledRenderer.SetActive(_isCurled);
		if(_isCurled)
		{
			if(!dead)
			{
				_rollingCollider.center = Vector3.zero;
				_currentIndicatorOrigin.localPosition = Vector3.zero;
				// A negative test height matches the sphere now being centred on the pivot.
				controller.groundedTestHeight = -_rollingCollider.radius;
				GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionZ;
				// "bubble" can be added twice when a watermelon is present; the RemoveAll on
				// uncurl clears every copy.
				ignoreBuffs.Add("bubble");
			}
			if(_watermelon != null)
			{
				transform.position = _watermelon.transform.position;
				_rollingCollider.transform.rotation = _watermelon.transform.rotation;
				_watermelon.Enter(this);
				_spray.Emit(5);
				ignoreBuffs.Add("bubble");
				_rollingSounds.enabled = true;
				// Zero static damping lets the melon keep rolling on the ground.
				controller.groundedDampingStatic = 0;
			}
			SoundFactory.Prefetch("watermelonEnter").SetPosition(transform.position).Play();
		}
		else
		{
			ignoreBuffs.RemoveAll(b => b == "bubble");
			// Lifts the character 0.3 units and moves the sphere down 0.43 units for the standing
			// pose.
			transform.position += Vector3.up * 0.3f;
			_rollingCollider.center = Vector3.up * -0.43f;
			_openGraphic.transform.rotation = Quaternion.identity;
			_currentIndicatorOrigin.localRotation = Quaternion.identity;
			_currentIndicatorOrigin.localPosition = _indicatorPosition;
			if(!dead)
			{
				controller.ResetDirectionX();
			}
			// Static damping goes back to ten times the normal grounded damping.
			controller.groundedDampingStatic = controller.groundedDamping * 10;
			GetComponent<Rigidbody>().constraints = _constraints;
			controller.groundedTestHeight = _groundedTestHeight;
			if(_watermelon != null)
			{
				_chunks.Emit(12);
				_spray.Emit(5);
				_watermelon.Return(this);
				SoundFactory.Prefetch("watermelonExit").SetPosition(transform.position).Play();
			}
			_watermelon = null;
		}
		// Pushes the context again so the offered actions reflect the new state.
		PushContext();
	}

	/// <summary>
	/// Does not call the base. It restores constraints and test height, then reapplies the current
	/// curl state.
	/// </summary>
	protected override void OnRespawn ()
	{
		GetComponent<Rigidbody>().constraints = _constraints;
		controller.groundedTestHeight = _groundedTestHeight;
		ValidateCurl();
	}


	void OnTriggerEnter(Collider other)
	{
		BlockBabyOstrichUncurl blocker = null;
		if(BlockBabyOstrichUncurl.Get(other, out blocker))
		{
			if(!_uncurlBlocker.Contains(blocker))
				_uncurlBlocker.Add(blocker);
		}
		// Runs on every trigger entry, blocker or not, so the offered actions refresh.
		PushContext();
	}
	
	void OnTriggerStay(Collider other)
	{
		// Watermelons are tracked only while open, so a curled character keeps the melon it is
		// inside.
		if(!_isCurled)
		{
			Watermelon wmel = Watermelon.Get(other);
			if(wmel != null)
				_watermelon = wmel;
		}
	}

	void OnTriggerExit(Collider other)
	{
		BlockBabyOstrichUncurl blocker = null;
		if(BlockBabyOstrichUncurl.Get(other, out blocker))
		{
			// Also drops destroyed (null) blockers.
			_uncurlBlocker.RemoveAll(b => b == null || b == blocker);
		}
		if(!_isCurled)
		{
			Watermelon wmel = Watermelon.Get(other);
			// Clears the target only when the trigger being left belongs to the tracked melon.
			if(wmel == _watermelon)
				_watermelon = null;
		}
		PushContext();
	}
	 

	void LateUpdate()
	{
		// Keeps the indicator upright while the body rolls.
		if(_isCurled)
			_currentIndicatorOrigin.rotation = Quaternion.identity;
	}
}
