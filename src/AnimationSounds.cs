/*
 * Plays footstep and landing sounds and spawns dust where the character meets the ground, through
 * FootStep and Land. Both calls have no effect while the component is disabled or the character
 * has a BubbleBuff. Both calls share one 0.15 second dust cooldown, and each places the dust with
 * a downward raycast against the controller's grounded mask.
 */
using UnityEngine;
using System.Collections.Generic;


public class AnimationSounds : MonoBehaviour {
    public string speed = "speed";
    public string footstepSound;
    public string landSound;
    public Animator animator;
    public JBCharacter character;
    public bool debug;
    public List<Transform> feet;

    public float pitch = 1.0f;

    /// <summary>
    /// Time.time before which no new dust may spawn.
    /// </summary>
    float lastSpawn;

	void OnEnable() {
	}

    public void FootStep( int foot ) {
        if( !enabled || character.HasBuff<BubbleBuff>() )
            return;

        float movement = animator.GetFloat( character.controller.horizontalMovementName );

        // A step only counts when the animator's horizontal movement value exceeds 0.2 in
        // magnitude and the controller is grounded.
        if( Mathf.Abs( movement ) > 0.2f && character.controller.Grounded ) {
            Transform trans = transform;

            // An out-of-range foot index falls back to this object's own transform.
            if( foot < feet.Count && foot >= 0 ) {
                trans = feet[foot];
            }

            RaycastHit rcHit;

            if (lastSpawn < Time.time && Physics.Raycast(trans.position, Vector3.down, out rcHit, 2f, character.controller.GroundedMask)) {
                if( debug ) {
                    Debug.DrawRay(rcHit.point, rcHit.normal + Random.onUnitSphere * 0.1f, Color.cyan, 2);
                }

                ObjectFactory.Prefetch("FootprintDust").Position(rcHit.point).Spawn();

				lastSpawn = Time.time + 0.15f;
			}

            // The movement value is passed straight through as volume, so faster movement plays
            // louder; the sound plays even when the cooldown blocks the dust.
            SoundFactory.Prefetch( footstepSound ).SetPosition( trans.position, false ).SetVolume( movement ).SetPitch( pitch ).Play();
        }
    }

    public void Land() {
        if( !enabled || character.HasBuff<BubbleBuff>() )
            return;

        SoundFactory.Prefetch( landSound ).SetPosition( transform.position, false ).Play();

        RaycastHit rcHit;

        Transform trans = transform;

		// Starting 0.5 above the transform, the 2-unit ray finds ground from 0.5 above to 1.5
		// below the object.
		if (lastSpawn < Time.time && Physics.Raycast(trans.position + Vector3.up * 0.5f, Vector3.down, out rcHit, 2f, character.controller.GroundedMask)) {
			if (debug) {
				Debug.DrawRay(rcHit.point, rcHit.normal + Random.onUnitSphere * 0.1f, Color.cyan, 2);
			}

            ObjectFactory.Prefetch("FootprintDust").Position(rcHit.point).Spawn();

			lastSpawn = Time.time + 0.15f;
		}
    }
}
