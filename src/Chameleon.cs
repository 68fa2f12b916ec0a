/*
 * Fires a tongue toward a point and, if it hits something, pulls the character toward the hit. The
 * pull also pushes any rigidbody it hit the other way. ContextAction raycasts up to _tongueLength,
 * and ShootTongueCoroutine tweens a free tip transform out to the hit, then pulls or retracts.
 * Whether the LineRenderer is enabled serves as the "tongue out" flag for Update, FixedUpdate and
 * the pull loop. RetractTongue clears that flag when it finishes.
 */
using UnityEngine;
using System.Collections;

public class Chameleon : JBCharacter 
{
	[SerializeField]
	private Transform _tongueOrigin;
	[SerializeField]
	private LineRenderer _tongueLine;
	[SerializeField]
	private bool		_autoDisconnectTongue;

	[SerializeField]
	private float _tongueLength = 5;
	[SerializeField]
	private float _tonguePower = 50f;
	/// <summary>
	/// The tongue tip is a standalone GameObject created in Awake. It is parented to the hit
	/// transform so it follows a moving target.
	/// </summary>
	private Transform _target;
	private Rigidbody _otherBody;
	/// <summary>
	/// Prevents a second pull loop from starting while one runs.
	/// </summary>
	private bool	_attached;

	void ShootTongue(RaycastHit? hit, Vector3 vector)
	{
		StartCoroutine(ShootTongueCoroutine(hit, vector));
	}

	public override void ContextAction(ContextItem contextItem)
	{
		base.ContextAction(contextItem);
		if(controller.inputEnabled && contextItem.type == ContextType.Tongue)
			ContextAction(contextItem.contextObject.transform.position);
	}

	/// <summary>
	/// Shoots the tongue towards position; it latches onto the first collider within reach.
	/// </summary>
	public override void ContextAction(Vector3 position)
	{
		Vector3 vector = (position - _tongueOrigin.position).normalized;
		RaycastHit hit;
		// A miss is passed as null, so the coroutine extends to full length and retracts.
		ShootTongue(Physics.Raycast(new Ray(_tongueOrigin.position, vector), out hit, _tongueLength) ? hit : (RaycastHit?)null, vector);
	}

	IEnumerator ShootTongueCoroutine(RaycastHit? hit, Vector3 vector)
	{
		Vector3	point = _tongueOrigin.position + (vector * _tongueLength);
		if(hit.HasValue)
			if(hit.Value.collider != null)
			{
				point = hit.Value.point;
				_otherBody = hit.Value.collider.attachedRigidbody;
			}
		// Uses the raw x component of the aim vector.
		controller.directionX = vector.x;
		controller.animator.SetBool("shoot", true);
		ShootAngle(Vector3.Angle(vector, transform.up));
		yield return new WaitForSeconds(0.1f);
		_tongueLine.enabled = true;
		MouthOpen(1);
		BBJuice.Juice(this, t => { _target.position = bbMath.Lerp(_tongueOrigin.position, point, t); }, 0.1f, BBJuice.Options.TweenQuadOut().Single("tongue").CallbackEnd(o => {
			controller.animator.SetBool("shoot", false);
			if(hit.HasValue)
			{
				_target.parent = hit.Value.transform;
				_target.position = point;
				// A hit without a collider retracts instead of pulling.
				if(hit.Value.collider == null)
					RetractTongue(0.2f, 0.05f);
				else PullTongue();
			}
			else RetractTongue(0.2f, 0.05f);			
		}));
	}

	/// <summary>
	/// Detaches the tip, tweens it back after delay, then reparents it and hides the line. Hiding
	/// the line ends any pull loop.
	/// </summary>
	private void RetractTongue(float time, float delay)
	{
		_target.parent = null;
		_attached = false;
		Vector3 start = _target.position;
		BBJuice.Juice(this, t => { _target.position = bbMath.Lerp(start, _tongueOrigin.position, t); }, time, BBJuice.Options.Delay(delay).TweenQuadIn().Single("tongue").CallbackEnd(o => {
			_target.parent = transform;
			_target.position = _tongueOrigin.position;
			_tongueLine.enabled = false;
			MouthOpen(0);
		}));
	}

	private void MouthOpen(float amount)
	{
		// The mouth is animator layer 2. Its weight tweens from the current value to amount over
		// 0.2 seconds.
		float start = controller.animator.GetLayerWeight(2);
		BBJuice.Juice(this, t => controller.animator.SetLayerWeight(2, bbMath.Lerp(start, amount, t)), 0.2f, BBJuice.Options.Single("mouth"));
	}

	private void ShootAngle(float amount)
	{
		controller.animator.SetFloat("shootAngle", amount);
	}

	private void PullTongue()
	{
		StartCoroutine(StartTonguePull());
	}

	IEnumerator StartTonguePull()
	{
		if(_attached)
			yield break;

		_attached = true;
		while(_tongueLine.enabled)
		{
			Vector3 cVector = _target.position - _tongueOrigin.position;
			float magnitude = cVector.magnitude;
			// With auto-disconnect, the pull stops once the tip is within 0.2 units.
			if(_autoDisconnectTongue && magnitude < 0.2f)
				break;
			cVector /= magnitude;
			GetComponent<Rigidbody>().AddForce(cVector * _tonguePower);
			if(_otherBody != null)
			{ 
				_otherBody.AddForce(-cVector * _tonguePower);
			}
			yield return new WaitForFixedUpdate();
		}
		RetractTongue(0.05f, 0f);
	}

	protected override void Awake ()
	{
		base.Awake ();
		_tongueLine.enabled = false;
		_target = new GameObject("tongue_target").transform;
	}

	void Start()
	{
		controller.animator.SetLayerWeight(2, 0);
	}

	protected override void Update()
	{
		base.Update();
		if(_tongueLine.enabled)
		{
			Vector3	v = _target.position - _tongueOrigin.position;
			float d = v.magnitude;
			
			_tongueLine.SetPosition(0, _tongueOrigin.position);
			_tongueLine.SetPosition(1, _target.position);
			// Width goes from 0.2 near the mouth to 0.05 at full reach. For example, with length 5
			// and d 2.5 the width is 0.125.
			float w = bbMath.Lerp(0.2f, 0.05f, Mathf.Clamp01(d / _tongueLength));
			_tongueLine.SetWidth(w, w);
		}
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		
		if(_tongueLine.enabled)
		{
			Vector3 vector = _tongueOrigin.position - _target.position;
			float magnitude = vector.magnitude;
			float p = magnitude / _tongueLength;
			// Past reach, auto-disconnect retracts. Otherwise an attached tongue acts as a rope:
			// the body is placed exactly _tongueLength from the tip and loses its velocity along
			// the tongue.
			if(p > 1)
			{
				if(_autoDisconnectTongue)
					RetractTongue(0.1f, 0.01f);
				else if(_attached)
				{
					vector = Vector3.ClampMagnitude(vector, _tongueLength);
					// Converts the tongue origin position back to the body position.
					Vector3 bodyOffset = transform.position - _tongueOrigin.position;
					Debug.DrawLine(_target.position, _target.position + vector + bodyOffset);
					GetComponent<Rigidbody>().position = _target.position + vector + bodyOffset;
					GetComponent<Rigidbody>().velocity = Vector3.Exclude(vector.normalized, GetComponent<Rigidbody>().velocity);
				}
			}
		}
	}

	public override void OnLaunched ()
	{
		base.OnLaunched ();
		RetractTongue(0.1f, 0);
	}

	public override void OnDamage (Hazard hazard)
	{
		base.OnDamage (hazard);
		RetractTongue(0.1f, 0);
	}
}
