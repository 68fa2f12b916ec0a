/*
 * Editor gizmo comparing bbMath.Slerp with Vector3.Slerp between two transforms at a given alpha.
 */
using UnityEngine;

public class SlerpTest : MonoBehaviour
{

    #region Vars

    public Transform start;
    public Transform end;

    public float alpha;

    #endregion


    #region Monobehaviour Methods

    void OnDrawGizmos()
    {
        if ( start == null || end == null ) {
            return;
        }

        Gizmos.DrawSphere( transform.position, 0.1f);

        Gizmos.color = Color.red;
        Gizmos.DrawSphere( start.position, 0.1f);
        Gizmos.color = Color.green;
        Gizmos.DrawSphere( end.position, 0.1f);

        // After this, gizmos are drawn in this transform's local space. The start and end local
        // positions, which are relative to their own parents, are placed as if they were children
        // of this object.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.yellow;
        Vector3 point = bbMath.Slerp( start.localPosition, end.localPosition, alpha);
        Gizmos.DrawSphere( point, 0.1f);

        Gizmos.color = Color.black;
        // Black marks the Unity result, so a mismatch with the yellow bbMath point shows as two
        // separate spheres.
        Gizmos.DrawSphere( Vector3.Slerp(start.localPosition, end.localPosition, alpha), 0.1f);
    }
    #endregion
}
