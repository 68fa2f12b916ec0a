/*
 * Counts objects tagged "Item" in its 2D trigger and stays blocked while the count is above zero.
 * After every change it asks the WindAreaController on its parent to re-check. When the item is
 * one of the deactivators, each target wind area's enabled flag is flipped, on both enter and
 * exit.
 */
using UnityEngine;

public class WindAreaSwitch : MonoBehaviour 
{
	[SerializeField]
	private WindArea[] targets;
	[SerializeField]
	private Transform[] deactivators;

	[SerializeField]
	public bool isBlocked;

	private int itemCount;

	void OnTriggerEnter2D(Collider2D coll)
	{
		if (coll.gameObject.tag == "Item")
		{
			for (int y = 0;y < deactivators.Length;y++)
			{
				if (coll.transform == deactivators[y])
				{
					for (int i = 0; i < targets.Length; i++)
					{
						targets[i].enabled = !targets[i].enabled;
					}
				}
			}

			itemCount++;
			isBlocked = true;
			
			transform.parent.GetComponent<WindAreaController>().CheckWindBlockers();
			
		}
	}
	void OnTriggerExit2D(Collider2D coll)
	{
		if (coll.gameObject.tag == "Item")
		{
			for (int y = 0;y < deactivators.Length;y++)
			{
				if (coll.transform == deactivators[y])
				{
					for (int i = 0; i < targets.Length; i++)
					{
						targets[i].enabled = !targets[i].enabled;
					}
				}
			}

			itemCount--;
			isBlocked = itemCount > 0;
			transform.parent.GetComponent<WindAreaController>().CheckWindBlockers();
		}
	}


}
