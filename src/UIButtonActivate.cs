using UnityEngine;

/// <summary>
/// Very simple script that toggles the active state of the specified object when the button gets clicked.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Activate")]
public class UIButtonActivate : MonoBehaviour
{
	/// <summary>
	/// Object to activate, deactivate, or toggle when the button gets clicked.
	/// </summary>

	public GameObject target;

	/// <summary>
	/// The desired active state. If 'false', then clicking on this object will deactivate it.
	/// </summary>

	public bool state = true;


	/// <summary>
	/// Always sets the same state rather than toggling, so repeated clicks have no further effect.
	/// </summary>
	void OnClick ()
	{
		// A missing target makes the click do nothing.
		if (target != null) NGUITools.SetActive(target, state);
	}
}
