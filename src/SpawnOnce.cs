/*
 * Creates one copy of a prefab at this object's position and rotation, immediately or after a
 * random delay. Then it destructs itself according to destructMode. Gizmos draw a red unit box
 * with a forward arrow to show where the copy will appear.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

[AddComponentMenu("DorreFen Toolkit/GameObject/SpawnOnce")]
public class SpawnOnce : MonoBehaviour {

	public GameObject origional;
	public bbDestructMode destructMode = bbDestructMode.DestroyGameObject;
	public float delay = 0;
	public float delayVarience = 0;

	bool spawned = false;

	public void Spawn() 
	{
		// spawned is only set on the delayed path, so that a second call cannot start another
		// wait. The immediate path relies on destructing this component.
		if(spawned || origional == null)
			return;

		if(delay == 0 && delayVarience == 0)
		{ 
			Instantiate(origional, transform.position, transform.rotation);
			bbGameObjectUtility.Destruct(this, destructMode);
		}
		else
		{
			// The delay is drawn from delay ± delayVarience. For example, 2 ± 0.5 gives 1.5 to 2.5
			// s. The position and rotation are captured now, so moving the object during the wait
			// does not change where the copy appears.
			StartCoroutine(WaitAndSpawn(delay + Random.Range(-delayVarience, delayVarience), transform.position, transform.rotation));
			spawned = true;
		}
	}

	IEnumerator WaitAndSpawn(float argDelay, Vector3 argPosition, Quaternion argRotation) 
	{
		yield return new WaitForSeconds(argDelay);
		Instantiate(origional, argPosition, argRotation);
		bbGameObjectUtility.Destruct(this, destructMode);
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		
		Gizmos.matrix = transform.localToWorldMatrix;
		// The box's centre is raised by half a unit so it rests on the pivot. The arrow shows the
		// local forward direction.
		Gizmos.DrawWireCube(Vector3.up * 0.5F, Vector3.one);

		Gizmos.color = new Color(0.5F, 0.0F, 0.0F);
		Gizmos.DrawRay((Vector3.up * 0.5F), Vector3.forward);

		Gizmos.DrawRay((Vector3.up * 0.5F) + Vector3.forward, (Vector3.back + (Vector3.right * 0.5F)) * 0.25F);
		Gizmos.DrawRay((Vector3.up * 0.5F) + Vector3.forward, (Vector3.back + (Vector3.left * 0.5F)) * 0.25F);

		Gizmos.DrawSphere(Vector3.zero, 0.125F);
	}

	void OnDrawGizmosSelected() 
	{
		Gizmos.color = new Color(1.0F, 0.0F, 0.0F, 0.5F);

		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawCube(Vector3.up * 0.5F, Vector3.one);
	}

}
