/*
 * Lets the giraffe lie across a plank zone as a bridge and curl up when launched. The shared
 * `_isPlanking` flag is set by context actions, damage and `Awake`. `ValidatePlank` is the one
 * place that applies the flag: it swaps colliders, toggles the controller, starts the `Plank` or
 * `Unplank` coroutine and refreshes context. While planking, `FilteredContextItems` disables every
 * base item and offers only unplank. Launch start and end curl and uncurl the giraffe by moving
 * its center of mass, toggling the curl collider and blending animator layer 1.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class Giraffe : JBCharacter
{
	#region Inspector members

#pragma warning disable 0649
	[SerializeField, InspectorNote ("Planking", "")]
	Transform _plankingOrigin;
	[SerializeField]
	List<Collider> _colliders;
	[SerializeField]
	Collider _plankCollider;
	[SerializeField]
	Collider _curlCollider;
	[SerializeField]
	Transform _plankRecoverOrigin;
	[SerializeField]
	AnimationCurve _plankCurve;
#pragma warning restore 0649
	
	#endregion
	
	/// <summary>
	/// Finds or adds a CenterOfMass component on first use, so `Curl` and `Unplank` need no prior
	/// setup.
	/// </summary>
	CenterOfMass com { get {
			if (_com == null)
			{
				_com = GetComponent<CenterOfMass>();
				if (_com == null)
				{
					_com = gameObject.AddComponent<CenterOfMass>();
				}
			}
			return _com;
		}
	}
	/// <summary>
	/// Rebuilt only when missing or detached from its character. Otherwise the same instance is
	/// returned, so the `enabled` flag set after it is added to the list still applies to that list
	/// entry.
	/// </summary>
	ContextItem unplank { get {
			if (_unplank == null || _unplank.character == null)
			{
				_unplank = new ContextItem {
					type = ContextType.Unplank,
					character = this,
					contextObject = contextObject
				};
			}
			return _unplank;
		}
	}

	bool _isPlanking;
	Rigidbody _plankBody;
	ContextObject _plankingContext;
	CenterOfMass _com;
	ContextItem _unplank;

	protected override void Awake ()
	{
		base.Awake ();
		var plankingOrigin = new GameObject("PlankingOrigin");
		_plankBody = plankingOrigin.AddComponent<Rigidbody>();
		_plankBody.isKinematic = true;
		_plankBody.transform.position = _plankingOrigin.transform.position;
		_curlCollider.enabled = false;
		if (_plankCollider == null) {
			_plankCollider = GetComponent<Collider> ();
		}
		_colliders.RemoveAll (c => c == null);
		// With `_isPlanking` still false, this enables the normal colliders and controller and
		// runs `Unplank` without the recovery animation.
		ValidatePlank (false);
	}
	protected override List<ContextItem> FilteredContextItems ()
	{
		var items = base.FilteredContextItems();
		items.ForEach(i => {
			// A base item stays enabled only if it already was, the giraffe is not planking, is
			// grounded and is active.
			i.enabled = i.enabled && !_isPlanking && controller.Grounded && IsActive;
		});
		items.Add(unplank);
		unplank.enabled = !HasBuff<BubbleBuff>() && _isPlanking;
		return items;
	}
	public override void ContextAction (ContextItem contextItem)
	{
		base.ContextAction (contextItem);
		if(contextItem.type == ContextType.Plank)
		{
			_isPlanking = true;
			// `Plank` later reads this context object to find its PlankZone and target position.
			_plankingContext = contextItem.contextObject;
			ValidatePlank(true);
		}
		else if(contextItem.type == ContextType.Unplank)
		{
			_isPlanking = false;
			ValidatePlank(true);
		}
	}

	public override void OnDamage (Hazard hazard)
	{
		base.OnDamage (hazard);
		// Damage always ends planking with the animated recovery, even when the giraffe was not
		// planking.
		_isPlanking = false;
		ValidatePlank(true);
	}

	public override void OnLaunched ()
	{
		Debug.Log("OnLaunch");
		base.OnLaunched ();
		StartCoroutine(Curl());
	}

	public override void OnLaunchEnd ()
	{
		Debug.Log("OnLaunchEnd");
		base.OnLaunchEnd ();
		StartCoroutine(Uncurl());
	}

	IEnumerator Curl()
	{
		// Starts the blend from the current weight, so a weight of 0.4 rises to 1 over 0.1 s.
		float weight = controller.animator.GetLayerWeight(1);
		com.worldCenterOfMass = _bubbleOrigin.position;
		_curlCollider.enabled = true;
		yield return BBJuice.Juice(controller.animator, t =>
		{
			controller.animator.SetLayerWeight(1, bbMath.Lerp(weight, 1f, t));
		}, .1f);
	}

	IEnumerator Uncurl()
	{
		float weight = controller.animator.GetLayerWeight(1);
		com.ResetCenterOfMass();
		_curlCollider.enabled = false;
		yield return BBJuice.Juice(controller.animator, t =>
		{
			controller.animator.SetLayerWeight(1, bbMath.Lerp(weight, 0f, t));
		}, .1f);
	}

	public override void Activate ()
	{
		base.Activate ();
	}

	public override void Deactivate ()
	{
		base.Deactivate ();
		_walkable.enabled = _walkable && !_isPlanking;
	}

	void ValidatePlank(bool animated)
	{
		for (int i = 0; i < _colliders.Count; i++) {
			_colliders [i].enabled = !_isPlanking;
		}
		_plankCollider.enabled = _isPlanking;
		// The controller stays off while planking so the scripted tweens alone move the body.
		controller.enabled = !_isPlanking;
		if (_isPlanking) {
			StartCoroutine (Plank ());
		} else {
			StartCoroutine(Unplank(animated));
		}
		PushContext();
	}

	IEnumerator Plank ()
	{
		// Adding the current position at the later step makes the planking origin land on the
		// context. For example, origin (1,0,0), context (3,0,0) and giraffe at (0,0,0) give a
		// target of (2,0,0).
		Vector3 diff = _plankingContext.transform.position - _plankingOrigin.position;
		var plankZone = _plankingContext.GetComponent<PlankZone>();
		controller.inputEnabled = false;
		if (plankZone.FallDirection != controller.directionX)
		{
			controller.directionX = plankZone.FallDirection;
			// The short wait only happens when the giraffe first has to turn to face the fall
			// direction.
			yield return new WaitForSeconds(.1f);
		}
		GetComponent<Rigidbody>().isKinematic = true;
		controller.animator.SetBool("plank", true);
		diff = diff + transform.position;
		var start = transform.position;
		yield return new WaitForSeconds(.5f);
		ProfileController<Profiles, Profile>.CurrentProfile.metrics.Add("giraPlank", 1f);
		yield return BBJuice.Juice(gameObject, t =>
		{
			transform.position = bbMath.Lerp(start, diff, t);
		}, .5f);
		var up = transform.up;
		// Rotates `up` about z by the zone angle, with the sign set by `fallLeft`. With 90° and
		// `fallLeft`, (0,1,0) becomes (-1,0,0).
		var target = Quaternion.Euler(0f, 0f, plankZone.fallLeft ? plankZone.angle : -plankZone.angle) * up;
		var rotation = Quaternion.Euler(plankZone.fallLeft ? 0f : 180f, 90f, 90f);
		yield return BBJuice.Juice(gameObject, t =>
		{
			transform.rotation = Quaternion.LookRotation(bbMath.Lerp(up, target, t).normalized, Vector3.forward) * rotation;
			// Re-solved every frame so the planking origin stays pinned to the zone while the body
			// rotates.
			transform.position = plankZone.transform.position - (_plankingOrigin.position - transform.position);
		}, 1.3f, BBJuice.Options.TweenAnimationCurve(_plankCurve));
		var planks = ProfileController<Profiles, Profile>.CurrentProfile.metrics.Add("girplank", 1f);
		// The value returned by the metrics `Add` is tested against a threshold of 100.
		ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[giraffeplank100]", planks, 100f);
		yield return new WaitForSeconds(1f);
		PushContext();
	}

	IEnumerator Unplank (bool animated)
	{
		var layerWeight = controller.animator.GetLayerWeight(1);
		GetComponent<Rigidbody>().useGravity = false;
		if(animated)
		{
			controller.enabled = false;
			var startPosition = transform.position;
			var endPosition = _plankRecoverOrigin.position;
			yield return BBJuice.Juice(gameObject, t =>
			                           {
				controller.animator.SetLayerWeight(1, bbMath.Lerp(layerWeight, 1f, t));
				transform.position = bbMath.Lerp(startPosition, endPosition, t);
			}, .125f);
			GetComponent<Rigidbody>().isKinematic = false;
			com.worldCenterOfMass = _bubbleOrigin.position;
			// Gives a random spin of magnitude 360, which is then eased toward a tenth of its
			// value over 0.25 s.
			GetComponent<Rigidbody>().angularVelocity = Random.onUnitSphere * 360f;
			yield return new WaitForSeconds(.125f);
			controller.animator.SetBool("plank", false);
			var aVel = GetComponent<Rigidbody>().angularVelocity * .1f;
			yield return BBJuice.Juice(gameObject, t => {
				GetComponent<Rigidbody>().angularVelocity = bbMath.Lerp(GetComponent<Rigidbody>().angularVelocity, aVel, t);
			}, .25f);
			controller.enabled = true;
			yield return new WaitForSeconds(.02f);
			// Alignment runs after a short wait once the controller is re-enabled.
			controller.AlignObject();
			yield return new WaitForSeconds(.2f);
			yield return BBJuice.Juice(gameObject, t => {
				controller.animator.SetLayerWeight(1, bbMath.Lerp(1f, 0f, t));
			}, .25f, BBJuice.Options.TweenQuadOut());
			com.ResetCenterOfMass();
		}
		GetComponent<Rigidbody>().useGravity = false;
		// Input returns at the end in both paths; without animation this happens immediately.
		controller.inputEnabled = true;
	}
}
