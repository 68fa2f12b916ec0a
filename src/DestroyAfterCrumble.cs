/*
 * Hides an object after it crumbles, with an optional particle burst, and hands it to a
 * RecoverZone; the whole step can be switched off for each object.
 */
using UnityEngine;

public class DestroyAfterCrumble : MonoBehaviour
{
	[SerializeField]
	private ParticleSource _particleSource;
	
	[SerializeField]
	private RecoverZone _recoverZone;
	
	[SerializeField]
	private bool _doDestroyAfterCrumble = true;

	public static bool Get(Component component, out DestroyAfterCrumble crumble)
	{
		crumble = component.GetComponent<DestroyAfterCrumble>();
		return (crumble != null);
	}

	public void DoDestroy(Collision collision)
	{
		if (!_doDestroyAfterCrumble)
		{
			return;
		}

		if (_particleSource != null)
		{
			if (collision.contacts.Length > 0)
			{
				// Aims the burst along the first contact's normal, then resets the direction so
				// later emits from the same source aren't skewed.
				_particleSource.worldDirection = collision.contacts[0].normal;
			}

			_particleSource.Emit();
			_particleSource.worldDirection = Vector3.zero;
		}

		// The object is deactivated, not destroyed, before it is handed to the recover zone.
		gameObject.SetActive(false);

		if (_recoverZone != null)
		{
			_recoverZone.Recover(this);
		}
	}
}
