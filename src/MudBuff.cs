/*
 * Works like the freeze buff but after a delay. The constructor schedules activation two seconds
 * ahead, and the first Update after that time activates it. Activation spawns a mud block sized to
 * the target's renderers and, for a character, slows its animator to a stop and calls
 * Freeze("mud"). activeTime is then set to -1, and Purge checks it to decide whether there is
 * anything to undo.
 */
using UnityEngine;
using System.Collections.Generic;

public class MudBuff : Buff {
	public MudBuff() : base(null) {
		Name = "mud";
		HorizontalMovement = 1f;
		VerticalMovement = 1f;
		// Time is read at construction, so the delay counts from when ApplyBuff creates the buff,
		// not from Apply.
		activeTime = Time.time + 2f;
	}
	
	public static MudBuff ApplyBuff(BuffableBehaviour buffable) {
		MudBuff mudBuff = buffable.GetBuff<MudBuff> ();
	
		if (mudBuff == null) {
			mudBuff = new MudBuff ();
			buffable.AddBuff (mudBuff);
		}
		
		return mudBuff;
	}
	
	GameObject _mud;
	JBCharacter _character;
	
	List<Renderer> renderers;
	float activeTime;
	
	public override void Apply (BuffableBehaviour target) {
		base.Apply (target);
	}

	public override void Update ()
	{
		base.Update ();
		// The positive check makes activation happen once. Example: a buff created at time 10 gets
		// activeTime 12, activates on the first Update after 12, and the -1 then blocks any
		// repeat.
		if (activeTime > 0 && activeTime < Time.time) {
			Activate();
			activeTime = -1;
		}
	}

	void Activate()
	{
		_character = Target as JBCharacter;
		
		if (Target.graphic != null) {
			renderers = new List<Renderer> { Target.graphic };
		} else {
			renderers = new List<Renderer>(Target.GetComponentsInChildren<Renderer>(false));
		}
		
		RepositionBlock(0f);
		
		if (_character != null) {
			float weight = _character.controller.animator.GetLayerWeight (1);
			float speed = _character.controller.animator.speed;
			
			BBJuice.Juice (_character.controller, delegate(float t) {
				_character.controller.animator.SetLayerWeight(1, bbMath.Lerp(weight, 0.5f, t));
				_character.controller.animator.speed = bbMath.Lerp(speed, 0f, t);
				RepositionBlock(t);
			}, 0.25f, BBJuice.Options.CallbackEnd(delegate(object o) {
				_character.Freeze("mud");
			}));
		}
	}
	
	private void RepositionBlock(float time) {
		if (_mud == null) {
			_mud = ObjectFactory.Prefetch("Mud", -1)
				.Parent(Target.transform)
				.Rotation(Quaternion.identity)
				.Spawn();
		}
		if (renderers.Count > 0) {
			Bounds bounds = new Bounds(renderers[0].bounds.center, Vector3.zero);
			for (int i = 0; i < renderers.Count; i++) {
				bounds.Encapsulate(renderers[i].bounds);
			}
			// The mud block's padding is 0.1, against 0.3 for the ice block, so it fits the target
			// more closely.
			_mud.transform.localScale = bbMath.Lerp(Vector3.zero, bounds.extents + (Vector3.one * 0.1f), time);
			_mud.transform.position = bounds.center;
		}
	}
	
	public override void Purge () {
		// A buff purged before its two seconds pass never spawned mud or froze the character, so
		// only the base cleanup runs.
		if (activeTime < 0) {
			ObjectFactory.Recycle(_mud);

			if (_character != null)
			{
				{
					float weight = _character.controller.animator.GetLayerWeight (1);
					float speed = _character.controller.animator.speed;
					
					BBJuice.Juice (_character.controller, delegate(float t) {
						_character.controller.animator.SetLayerWeight(1, bbMath.Lerp(weight, 0f, t));
						_character.controller.animator.speed = bbMath.Lerp(speed, 1f, t);
					}, 0.2f, BBJuice.Options.CallbackEnd(delegate(object o) {
						_character.Unfreeze("mud");
					}));
				}
			}
		}

		base.Purge();
	}
}
