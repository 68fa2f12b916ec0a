using UnityEngine;

public class RecoverZone : MonoBehaviour {

	[SerializeField]
	private Transform _origin;

	void Start () {
	
	}
	
	void Update () {
	
	}
	
	/// <summary>
	/// The rock has been recovered, move it back to the origin, reactivate it and stop its motion
	/// </summary>
	/// <param name="crumble"></param>
	public void Recover(DestroyAfterCrumble crumble)
	{
		// Requires _origin and a Rigidbody on the rock. The rock is reactivated before its motion
		// is cleared.
		crumble.transform.position = _origin.position;
		crumble.gameObject.SetActive(true);
		crumble.GetComponent<Rigidbody>().velocity = Vector3.zero;
		crumble.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
	}
}
