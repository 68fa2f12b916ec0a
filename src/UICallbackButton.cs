/*
 * Forwards a click on this object to an assignable Action, and does nothing when none is set.
 */
using UnityEngine;
using System;

public class UICallbackButton : MonoBehaviour
{
	public UIButton button;
    public Action onClick;
	
	void Awake() 
	{
		if (button == null)
		{
			button = GetComponent<UIButton>();
		}
	}
	
	void OnClick()
	{
		if (onClick != null)
		{
			onClick();
		}
	}
}
