/*
 * When every Restarter in the list has inPosition set, this loads the mechanicLevelLoader scene.
 * If mustCollectAll is set and collectibles remain, it instead shows a message for one second. The
 * list is rebuilt from children on Awake and when doSetExits is ticked in the Inspector.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class GroupRestarter : MonoBehaviour {

    public List<Restarter> allRestarters;
	public bool doSetExits;
	
	public bool mustCollectAll;
	public CollectibleController collectibleController;

    public TextMesh message;

	void Awake()
	{
		SetExits();
	}
    
	void OnValidate()
	{
		if(doSetExits)
		{
			SetExits();
			doSetExits = false;
		}
	}

	void SetExits()
	{
        allRestarters.Clear();
		// GetComponentInChildren<Transform>() returns this object's own transform, and iterating
		// it yields the direct children, each adding one entry (null for a child without a
		// Restarter).
		foreach(Transform t in GetComponentInChildren<Transform>())
		{
			allRestarters.Add(t.GetComponent<Restarter>());	
		}
	}

	void Start () {
		
	}
	
	public void CheckRestarters () {
		if(allRestarters.TrueForAll((Restarter r) => r.inPosition))
		{
			if(mustCollectAll && collectibleController.collectibles.Count > 0)
			{
				message.text = "Collect all collectibles.";
				message.gameObject.SetActive(true);
				StartCoroutine(HideMessage());
			}
			else
			{
                ReturnToMain();
            }
		}

	}

	IEnumerator HideMessage(){
		yield return new WaitForSeconds(1f);
		
		message.gameObject.SetActive(false);
	}
	
	private void Restart()
    {
        Application.LoadLevel(Application.loadedLevelName);
    }

    private void ReturnToMain()
    {
		Application.LoadLevel("mechanicLevelLoader");
    }
}
