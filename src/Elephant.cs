/*
 * Elephant character that spits seeds and, using its trunk, inhales and then blows a wind area.
 * _trunkContents carries state between calls: Inhale sets it to Air, and Exhale spawns a wind
 * area, waits on a 6-length tween and resets it to Nothing. FilteredContextItems always appends
 * the inhale and exhale items with exactly one of them enabled. Every item also requires the
 * character to be active and grounded with input enabled.
 */
using UnityEngine;
using System.Collections;

public class Elephant : JBCharacter
{
	[SerializeField]
	private Transform		_spitOrigin;
	[SerializeField]
	private Transform		_head;

	private ElephantTrunkContents _trunkContents;
	private ContextItem	_inhale;
	private ContextItem	_exhale;

	/// <summary>
	/// Rebuilt when missing or when its character reference has been cleared.
	/// </summary>
	private ContextItem inhale
	{ get { return (_inhale == null || _inhale.character == null) ? _inhale = new ContextItem() { type = ContextType.Inhale, character = this, contextObject = contextObject } : _inhale; } }
	private ContextItem	exhale
	{ get { return (_exhale == null || _exhale.character == null) ? _exhale = new ContextItem() { type = ContextType.Exhale, character = this, contextObject = contextObject } : _exhale; } }
	public override bool PoweredUp
	{ get { return HasPickup(PickupItem.WatermelonSeed); } }

	protected override void Awake ()
	{
		base.Awake ();
	}

	public override void ContextAction (ContextItem contextItem)
	{
		Debug.Log(contextItem.type);
		base.ContextAction (contextItem);
		if(controller.inputEnabled)
		switch(contextItem.type)
		{
		case ContextType.Collect:
			Pickup pickup = null;
			if(Pickup.Get(contextItem.contextObject, out pickup))
				pickup.CollectPickup(this);
			break;
		case ContextType.Inhale:
			if(_trunkContents == ElephantTrunkContents.Nothing)
				Inhale();
			break;
		case ContextType.Exhale:
			if(_trunkContents != ElephantTrunkContents.Nothing)
				StartCoroutine(Exhale(_trunkContents, _head.position + (Vector3.right * 5 * controller.directionX)));
			break;
		case ContextType.SpitSeed:
			if(!this.HasBuff<BubbleBuff>() && HasPickup(PickupItem.WatermelonSeed))
				StartCoroutine(ShootSeed(contextItem.contextObject.transform.position));
			break;
		}
	}

	protected override System.Collections.Generic.List<ContextItem> FilteredContextItems ()
	{
		System.Collections.Generic.List<ContextItem> list = base.FilteredContextItems();
		list.ForEach(i =>
		{
			if(i.type == ContextType.SpitSeed)
			{
				// SpitSeed needs a seed and no BubbleBuff, and the item must not belong to this
				// character.
				i.enabled = i.enabled && !this.HasBuff<BubbleBuff>() && HasPickup(PickupItem.WatermelonSeed) && i.ContextCharacter != this;
			}
			else if(i.type == ContextType.Collect)
				i.enabled = i.enabled && !this.HasBuff<BubbleBuff>() && i.ContextCharacter != this;
		});
		list.Add(inhale);
		list.Add(exhale);
		// Inhale is offered only when the trunk is empty, and exhale only when it is not.
		inhale.enabled = _trunkContents == ElephantTrunkContents.Nothing;
		exhale.enabled = !inhale.enabled;
		list.ForEach(i => i.enabled = i.enabled && IsActive && controller.inputEnabled && controller.Grounded);
		return list;
	}

	private void Inhale()
	{
		float weight = controller.animator.GetLayerWeight(2);
		_trunkContents = ElephantTrunkContents.Air;
		if(_trunkContents == ElephantTrunkContents.Air)
		{
			controller.animator.SetFloat("shootAngle", 90);
			// Blends layer 2 toward 1 over 1.25 with input locked. Input is unlocked at the end,
			// and the context is pushed at both ends.
			BBJuice.Juice(this, t => { controller.animator.SetLayerWeight(2, bbMath.Lerp(weight, 1, t)); }, 1.25f, BBJuice.Options.CallbackStart(o => {
				controller.inputEnabled = false;
				controller.animator.SetBool("shoot", true);
				PushContext();
			}).CallbackEnd(o => {
				controller.inputEnabled = true;
				controller.animator.SetBool("shoot", false);
				PushContext();
			}));
		}
	}

	private IEnumerator Exhale(ElephantTrunkContents contents, Vector3 position)
	{
		controller.inputEnabled = false;
		PushContext();
		float dir = Mathf.Sign(position.x - _head.position.x);
		float startWeight = controller.animator.GetLayerWeight(2);
		if(dir != controller.directionX)
		{
			controller.directionX = dir;
			yield return new WaitForSeconds(0.1f);
		}
		controller.animator.SetBool("shoot", true);
		controller.animator.SetFloat("shootAngle", Vector3.Angle(Vector3.up, position - _head.position));

		// The wind area spawns at the spit origin and ignores this elephant's colliders.
		Transform windArea = ObjectFactory.Prefetch("ElephantWindArea").Parent().Position(_spitOrigin.position).Spawn().Action<WindArea>(area => {
			area.IgnoreColliders(gameObject);
		}).GetComponent<Transform>();

		// Zeroing z keeps the wind direction in the play plane.
		windArea.right = Vector3.Scale(position - _spitOrigin.position, new Vector3(1, 1, 0));

		// Keeps the area pinned to the moving spit origin while layer 2 fades to 0. The coroutine
		// waits for this tween.
		yield return BBJuice.Juice(this, t => {
			windArea.position = _spitOrigin.position;
			controller.animator.SetLayerWeight(2, bbMath.Lerp(startWeight, 0, t)); 
		}, 6);

		ObjectFactory.Recycle(windArea.gameObject);
		yield return new WaitForSeconds(0.1f);
		controller.animator.SetBool("shoot", false);
		yield return new WaitForSeconds(0.1f);
		// Contents reset only after the blow ends, so inhale is not offered mid-exhale.
		_trunkContents = ElephantTrunkContents.Nothing;
		controller.inputEnabled = true;
		PushContext();
	}

	IEnumerator ShootSeed(Vector3 position)
	{
		controller.inputEnabled = false;
		PushContext();
		float dir = Mathf.Sign(position.x - _head.position.x);
		if(dir != controller.directionX)
		{
			controller.directionX = dir;
			yield return new WaitForSeconds(0.1f);
		}
		controller.animator.SetBool("shoot", true);
		controller.animator.SetFloat("shootAngle", Vector3.Angle(Vector3.up, position - _head.position));
		yield return new WaitForSeconds(0.1f);
		// Adds 1 to the "eleSeed" metric and tests the total against 50.
		float spits = ProfileController<Profiles, Profile>.CurrentProfile.metrics.Add("eleSeed", 1);
		ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[elephantpips50]", spits, 50f);
		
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
}
