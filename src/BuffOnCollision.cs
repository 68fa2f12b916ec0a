/*
 * Applies a named buff when a rigidbody with a BuffableBehaviour starts touching this object,
 * through physics collisions or ray events, and another named buff when it stops touching. The two
 * string fields choose the buffs. The two flags first strip the opposite buff so the enter and
 * exit buffs don't pile up.
 */
using UnityEngine;

public class BuffOnCollision : MonoBehaviour, IRayCollidable
{
    //cheating
    public bool removeExitBuffOnEnter;
    public bool removeEnterBuffOnExit;


    public string buff = "freeze";
    public string buffOnExit = string.Empty;

	void OnEnable () {
	}

    void OnCollisionEnter(Collision collision) {
        BuffOnEnter(collision.collider);
    }
    void OnCollisionExit(Collision collision) {
        BuffOnExit(collision.collider);
    }

    void BuffOnEnter(Collider other)
    {
        // A disabled component still receives collision messages, so the check here stops it from
        // applying buffs.
        if (!enabled)
            return;

        BuffableBehaviour buffable = null;

		if (BuffableBehaviour.Get(other.attachedRigidbody, out buffable)) {
			//cheaty
			if (removeExitBuffOnEnter) {
				buffable.RemoveAllBuffs(buffOnExit);
			}


            // On enter, only "freeze" and "muddy" are handled; any other value applies nothing.
            switch (buff) {
                case "freeze":
					FreezeBuff.ApplyBuff(buffable);
                	break;
                case "muddy":
                	Debug.Log("MUDDY");
					MuddyBuff.ApplyBuff(buffable);
                	break;
            }
		}
    }

    public void OnRayEnter(Collider other)
    {
        BuffOnEnter(other);
    }

    public void OnRayStay(Collider other)
    {
    }

    public void OnRayExit(Collider other)
    {
        BuffOnExit(other);
    }

    void BuffOnExit(Collider other)
    {
        if (!enabled)
            return;

        BuffableBehaviour buffable = null;

        if (BuffableBehaviour.Get(other.attachedRigidbody, out buffable)) {
            Debug.Log(buff);

			if (removeEnterBuffOnExit) {
				buffable.RemoveAllBuffs(buff);
			}


            // On exit, "freeze" and "mud" are accepted, where "mud" is the delayed MudBuff and not
            // "muddy". The enter and exit buff names therefore use different sets.
            switch (buffOnExit) {
                case "freeze":
                    FreezeBuff.ApplyBuff(buffable);
                    break;
                case "mud":
                    MudBuff.ApplyBuff(buffable);
                    break;
            }
        }
    }
}
