/*
 * Projectile that turns its up axis along its velocity every frame. It recycles itself when it
 * hits any solid collider not on its ignore list, or two seconds after spawning, and it clears the
 * ignore list on recycle.
 */
using System.Collections.Generic;

using UnityEngine;

public class WatermelonSeed : MonoBehaviour, ISpawnable
{

	void Update ()
	{
		transform.up = GetComponent<Rigidbody>().velocity;
	}

	void OnTriggerEnter(Collider collider)
	{
		if (!collider.isTrigger && 
		    !ignoreColliders.Contains(collider))
		{
			ObjectFactory.Recycle(gameObject);
		}
	}

	public void OnSpawn()
	{
		ObjectFactory.Recycle(gameObject, 2f);
		SoundFactory.Prefetch("watermelonSeed").SetPosition(transform.position).Play();
	}

	public void OnRecycle()
	{
		ignoreColliders.Clear();
	}

	private List<Collider> ignoreColliders = new List<Collider>();
	public void IgnoreColliders(GameObject root)
	{
		ignoreColliders.AddRange(root.GetComponentsInChildren<Collider>(true));
	}
}
