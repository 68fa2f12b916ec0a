/*
 * Something that can be destroyed: Kill emits debris, notifies onCrush listeners, then recycles
 * the object or deactivates it.
 */
using UnityEngine;

public class Crushable : MonoBehaviour, ISpawnable
{
	public event System.Action<Crushable> onCrush;

	public bool crushOnTrigger;
	public bool recycleOnCrush;
	public ParticleSource debris;
	public float crushResistence = 5f;

	/// <summary>
	/// Returns false for a null component, so callers can pass a rigidbody that may be missing.
	/// </summary>
	public static bool Get(Component component, out Crushable crushable)
	{
		if (component == null)
		{
			crushable = null;
			return false;
		}

		crushable = component.GetComponent<Crushable>();
		return crushable != null;
	}

	/// <summary>
	/// Clearing onCrush on spawn and recycle keeps a pooled object from calling subscribers from an
	/// earlier use.
	/// </summary>
	void ISpawnable.OnSpawn()
	{
		onCrush = null;
	}
	void ISpawnable.OnRecycle()
	{
		onCrush = null;
	}

	public void Kill()
	{
		if (debris != null)
		{
			debris.Emit();
		}

		if (onCrush != null)
		{
			onCrush(this);
		}

		if (recycleOnCrush)
		{
			ObjectFactory.Recycle(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
