/*
 * Forwards an integer swing origin to the serialized Monkey's SwapSwingOrigin.
 */
using UnityEngine;

public class MonkeyAnimation : MonoBehaviour 
{
	[SerializeField ] private Monkey _monkey;

	public void SwapOrigin(int origin) 
	{
		_monkey.SwapSwingOrigin( origin);
	}
}
