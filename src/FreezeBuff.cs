/*
 * Encases a target in an ice block sized to its renderers. For a character it also turns off
 * surface alignment, then over 0.25 seconds slows the animator to a stop while the block grows,
 * and calls Freeze at the end. Crushing the block or purging the buff runs AnimateUnfreeze, which
 * blends the animator back and restores gravity. ApplyBuff reuses an existing FreezeBuff, so
 * repeated calls do not stack.
 */
using UnityEngine;
using System.Collections.Generic;

public class FreezeBuff : Buff {
    public FreezeBuff() : base(null) {
        Name = "freeze";
		HorizontalMovement = 1f;
		VerticalMovement = 1f;
    }

	public static FreezeBuff ApplyBuff(BuffableBehaviour buffable) {
		FreezeBuff freezeBuff = buffable.GetBuff<FreezeBuff> ();
		
		if (freezeBuff == null) {
			freezeBuff = new FreezeBuff ();
			buffable.AddBuff (freezeBuff);
		}

		return freezeBuff;
	}

	GameObject _iceGraphic;
	JBCharacter _character;

    List<Renderer> renderers;
    
    public override void Apply (BuffableBehaviour target) {
        base.Apply (target);

		// Targets that are not characters get only the ice block, and the animation steps below
		// are skipped.
		_character = target as JBCharacter;

		if (target.graphic != null) {
			// If the target has a graphic renderer, it alone defines the bounds; otherwise every
			// active child renderer does.
			renderers = new List<Renderer> { target.graphic };
		} else {
            renderers = new List<Renderer>(target.GetComponentsInChildren<Renderer>(false));
		}

		// Calling this at time 0 spawns the block at zero scale before the juice grows it.
		RepositionBlock(0f);

		if (_character != null) {
			float weight = _character.controller.animator.GetLayerWeight (1);
			float speed = _character.controller.animator.speed;

			_character.controller.UseSurfaceAlignment = false;

			BBJuice.Juice (_character.controller, delegate(float t) {
                _character.controller.animator.SetLayerWeight(1, bbMath.Lerp(weight, 0.5f, t));
				_character.controller.animator.speed = bbMath.Lerp(speed, 0f, t);
				RepositionBlock(t);
			}, 0.25f, BBJuice.Options.CallbackEnd(delegate(object o) {
				_character.Freeze();
			}));
		}
    }

	private void RepositionBlock(float time) {
		if (_iceGraphic == null) {
			ObjectFactorySpawnHandler handler = ObjectFactory.Prefetch("Ice", -1)
				.Parent(Target.transform)
				.Rotation(Quaternion.identity)
				.Spawn();

			_iceGraphic = handler;

            System.Action<Crushable> onCrush = null;
            // The handler removes itself after the first crush, so each subscription thaws the
            // character only once.
            onCrush = delegate(Crushable cr) {
                if (_character != null) {
                    AnimateUnfreeze(_character);
                }
                cr.onCrush -= onCrush;
            };

            handler.Action<Crushable>(delegate (Crushable c) { c.onCrush += onCrush; });
		}

        if (renderers.Count > 0) {
            // Keeps the ice block's own renderer out of the bounds it is sized to.
            renderers.RemoveAll(delegate(Renderer r) { return r == _iceGraphic.GetComponent<Renderer>(); });

            Bounds bounds = new Bounds(renderers[0].bounds.center, Vector3.zero);

            for (int i = 0; i < renderers.Count; i++) {
                bounds.Encapsulate(renderers[i].bounds);
            }

            // The scale grows from zero to the bounds' half-size plus 0.3. Example: extents of (1,
            // 0.5, 0.5) at t = 0.5 give (0.65, 0.4, 0.4).
            _iceGraphic.transform.localScale = bbMath.Lerp(Vector3.zero, bounds.extents + (Vector3.one * 0.3f), time);
			_iceGraphic.transform.position = bounds.center;
		}
	}

	private void AnimateUnfreeze(JBCharacter character) {
		float weight = character.controller.animator.GetLayerWeight (1);
		float speed = character.controller.animator.speed;

		// Gravity stays at zero during the thaw and is set to 1 when it ends, not back to an
		// earlier value.
		character.controller.gravityScale = 0f;

		BBJuice.Juice (character.controller, delegate(float t) {
            character.controller.animator.SetLayerWeight(1, bbMath.Lerp(weight, 0f, t));
			character.controller.animator.speed = bbMath.Lerp(speed, 1f, t);
		}, 0.2f, BBJuice.Options.CallbackEnd(delegate(object o) {
			character.Unfreeze();
			character.controller.gravityScale = 1f;
		}));
	}
    
    public override void Purge () {
        ObjectFactory.Recycle(_iceGraphic);
        base.Purge();

		if (_character != null) {
			AnimateUnfreeze(_character);
		}
    }
}
