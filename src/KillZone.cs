/*
 * Draws this object's box collider in the editor: a faint red box at all times, and a stronger
 * filled and wired box when selected. A collider that is not a box draws nothing.
 */
using UnityEngine;

public class KillZone : MonoBehaviour 
{
	void OnDrawGizmosSelected()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = new Color(1,0,0,0.75F);

		BoxCollider col = (GetComponent<Collider>() as BoxCollider);

		if (col != null)
		{
			Gizmos.DrawCube(col.center, col.size);
			Gizmos.DrawWireCube(col.center, col.size);
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = new Color(1, 0, 0, 0.25F);

		BoxCollider col = (GetComponent<Collider>() as BoxCollider);
		
		if (col != null)
		{
			Gizmos.DrawCube(col.center, col.size);
		}
	}
}
