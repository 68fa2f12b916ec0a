/*
 * Keeps a serialized local centre of mass and pushes it to the Rigidbody on enable and on every
 * set. Reset seeds it from the body's computed value.
 */
using UnityEngine;

[RequireComponent (typeof(Rigidbody))]
public class CenterOfMass : MonoBehaviour 
{
	[SerializeField] private Vector3 _centerOfMass;
	public Vector3 centerOfMass
	{
		get { return _centerOfMass; }
		set
		{
			_centerOfMass = value;
			GetComponent<Rigidbody>().centerOfMass = _centerOfMass;
		}
	}
	public Vector3 worldCenterOfMass
	{
		get { return GetComponent<Rigidbody>().worldCenterOfMass; }
		// Does not update the stored value, so re-enabling restores the stored value.
		set { GetComponent<Rigidbody>().centerOfMass = transform.InverseTransformPoint(value); }
	}

	void Reset()
	{
		centerOfMass = GetComponent<Rigidbody>().centerOfMass;
	}

	public void ResetCenterOfMass()
	{
		GetComponent<Rigidbody>().centerOfMass = _centerOfMass;
	}

	void OnEnable()
	{
		centerOfMass = _centerOfMass;
	}
}
