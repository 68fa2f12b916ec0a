/*
 * Turns every listed wind area object off when all switches report blocked, and on otherwise. The
 * switches call CheckWindBlockers each time their state changes, and an empty switch list counts
 * as all blocked.
 */
using UnityEngine;
using System.Collections.Generic;

public class WindAreaController : MonoBehaviour 
{
	[SerializeField]
	private List<WindAreaSwitch> windAreaSwitchers;
    [SerializeField]
    private List<GameObject> windAreas;

	public void CheckWindBlockers()
	{

		if (windAreaSwitchers.TrueForAll(w => w.isBlocked == true))
		{
			SwitchWindAreaActive(false);
		}
		else
		{
			SwitchWindAreaActive(true);
		}


	}

    private void SwitchWindAreaActive(bool value)
    {
        foreach (var item in windAreas)
        {
            item.SetActive(value);
        }
    }

	
	
	
}
