/*
 * Lets one character hide inside the watermelon. Entering records the owner, hides the graphic,
 * disables the colliders and context object, and moves the character to the melon's position. Only
 * that owner can return, which shows the graphic again and re-enables the colliders.
 */
using UnityEngine;

public class Watermelon : MonoBehaviour {

	public static Watermelon Get(Component component)
	{
		return component.GetComponent<Watermelon>();
	}

	[SerializeField]
	private GameObject _graphic;

	[SerializeField]
	private Collider[] _colliders;

	[SerializeField]
	private ContextObject _contextObject;

	private JBCharacter _owner;

	public void Enter(JBCharacter character)
	{
		if (_owner == null && character != null)
		{
			_owner = character;
			_graphic.SetActive(false);
			SetColliders(false);

			character.transform.position = transform.position;
		}
	}

	public void Return(JBCharacter character)
	{
		if (character == _owner)
		{
			_owner = null;
			_graphic.SetActive(true);
			SetColliders(true);
		}
	}

	private void SetColliders(bool enabled)
	{
		if (_contextObject != null)
		{
			_contextObject.enabled = enabled;
		}
		
		for (int i = 0; i < _colliders.Length; ++i)
		{
			_colliders[i].enabled = enabled;
		}
	}
}
