/*
 * Trigger pickup for characters. When a collider enters whose object name matches one of its
 * character types, it starts the parent controller's message coroutine, removes itself from that
 * controller's list and destroys its own object.
 */
using UnityEngine;

public class Collectible : MonoBehaviour {
	public CharacterType[] charTypes;

	void OnTriggerEnter2D(Collider2D other) 
	{
		for (int i = 0; i < charTypes.Length; i ++) 
		{
			if (other.name == charTypes[i].ToString())
			{
				transform.parent.gameObject.GetComponent<CollectibleController>().StartCoroutine(transform.parent.GetComponent<CollectibleController>().CollectibleCollected(charTypes[i]));	
				transform.parent.GetComponent<CollectibleController>().collectibles.Remove(this);	
				Destroy(gameObject);
			}
		}
	}
}
