/*
 * Frog that moves its capsule collider up and down with the animator's JumpCurve and shifts the
 * controller's movement guards to match. It counts jumps for a metric. Each physics step it
 * reports to the animator whether a ray upward is blocked.
 */
using UnityEngine;

public class Frog : JBCharacter
{
	[SerializeField]
	private Animator _animator;
	[SerializeField]
	private float _minCapsulePos;
	[SerializeField]
	private float _maxCapsulePos;

	[SerializeField]
	private float _sprintHeightTest = 1;
	private CapsuleCollider capsuleCollider;
	private float _movementGuardTop;
	private float _movementGuardBottom;

	protected override void Awake ()
	{
		base.Awake ();
		// Guards are stored relative to the minimum capsule position so Update can add the current
		// y. For example, top 1 and min 0.2 give 0.8, and y 0.5 then gives 1.3.
		_movementGuardTop = controller.MovementGuardTop - _minCapsulePos;
		_movementGuardBottom = controller.MovementGuardBottom + _minCapsulePos;
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();
		if (capsuleCollider == null)
			capsuleCollider = GetComponent<CapsuleCollider>();
	}

	protected override void Update()
	{
		base.Update();
		
		float y = bbMath.Lerp(_minCapsulePos, _maxCapsulePos, _animator.GetFloat("JumpCurve"));
		capsuleCollider.center = new Vector3(0, y);
		controller.MovementGuardTop = y + _movementGuardTop;
		controller.MovementGuardBottom = _movementGuardBottom - y;
	}

	public override void ApplyInput (float horizontal, float vertical, Vector3? jump)
	{
		if(jump.HasValue)
		{
			float jumps = ProfileController<Profiles, Profile>.CurrentProfile.metrics.Add("frogJump", 1);
			ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[frogjump500]", jumps, 500f);
		}
		base.ApplyInput (horizontal, vertical, jump);
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();

		// Casts _sprintHeightTest along gravityScale times up, skipping colliders the controller
		// ignores. Any other hit sets "blocked".
		RaycastHit[] cast = Physics.RaycastAll(transform.position, Vector3.up * controller.gravityScale, _sprintHeightTest, controller.GroundedMask);
		bool blocked = false;
		for(int i = 0; i < cast.Length; ++i)
		{
			if(controller.IgnoreGroundColliders.Contains(cast[i].collider))
				continue;
			blocked = true;
			break;
		}
		controller.animator.SetBool("blocked", blocked);
	}

	protected override void OnRespawn ()
	{
		base.OnRespawn ();
		// Respawning re-enables gravity.
		controller.useGravity = true;
	}
}
