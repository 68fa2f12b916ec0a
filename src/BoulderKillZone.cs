/*
 * On each physics step of contact, passes the collision to DoDestroy on a touching collider's
 * DestroyAfterCrumble.
 */
using UnityEngine;

public class BoulderKillZone : MonoBehaviour
{
    private void OnCollisionStay(Collision collision)
    {
        DestroyAfterCrumble destroyer;

        if (DestroyAfterCrumble.Get(collision.collider, out destroyer))
            destroyer.DoDestroy(collision);
    }
}
