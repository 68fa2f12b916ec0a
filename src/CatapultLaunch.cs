/*
 * Relays Launch to the catapult, which OnValidate finds in the parents when it is unset.
 */
using UnityEngine;

public class CatapultLaunch : MonoBehaviour
{
	public Catapult catapult;

	void Launch()
	{
		catapult.ContinueLaunch();
	}

	void OnValidate()
	{
		if(catapult == null) catapult = GetComponentInParent<Catapult>();
	}
}
