/*
 * Parent of collectible children. On Awake it hides the message text and gathers the child
 * collectibles into a list. When a child reports a pickup, it shows that character's name in the
 * text mesh for messageTime seconds, then hides it again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CollectibleController : MonoBehaviour {
	public TextMesh text;
	public float messageTime = 1;

	public List<Collectible> collectibles;

	void Awake () {
		if (text != null)
			text.gameObject.SetActive(false);
		
		foreach (Collectible c in transform.GetComponentsInChildren<Collectible>())
		{
			collectibles.Add(c);	
		}
	}

	public IEnumerator CollectibleCollected(CharacterType charType)
	{
		text.text = charType.ToString().ToUpper() + " GOT THE THING!";
		text.gameObject.SetActive(true);
		yield return new WaitForSeconds(messageTime);
		text.gameObject.SetActive(false);
	}
}
