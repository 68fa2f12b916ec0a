/*
 * Hides the block and turns off its 2D box collider standTime seconds after any 2D trigger entry,
 * then restores both after another resetTime seconds.
 */
using UnityEngine;
using System.Collections;

public class FallingBlock : MonoBehaviour
{
	public float resetTime = 2.0f;
	public float standTime = 1.0f;

	void OnTriggerEnter2D(Collider2D other)
	{
		StartCoroutine(TurnOff());
	}

	IEnumerator TurnOff(){
		yield return new WaitForSeconds(standTime);
		GetComponent<MeshRenderer>().enabled=false;
		GetComponent<BoxCollider2D>().enabled=false;
		yield return new WaitForSeconds(resetTime);
		GetComponent<MeshRenderer>().enabled=true;
		GetComponent<BoxCollider2D>().enabled=true;
	}
}
