/*
 * When a character leaves its shell, spawns a shell object just ahead of and below the character
 * and animates the shell renderer in from the tortoise's shell position. When the character that
 * owns the shell enters it again, the shell object is recycled.
 */
using UnityEngine;

public class TortoiseShell : MonoBehaviour {

	public static TortoiseShell Get(Component component)
	{
		return component.GetComponent<TortoiseShell>();
	}
		
	[SerializeField]
	private Renderer _shell;

	private JBCharacter _owner;

	public void EnterShell(JBCharacter character)
	{
		if (_owner == character)
		{
			ObjectFactory.Recycle(gameObject);
		}
	}

	public static TortoiseShell ExitShell(JBCharacter character)
	{
		TortoiseShell shell = ObjectFactory.Prefetch("TortoiseShell").Position(character.transform.position + character.transform.forward * 1.5f - character.transform.up * 0.5f).Parent(null).Spawn().GetComponent<TortoiseShell>();
		Tortoise tortoise = character as Tortoise;
		BBJuice.MoveFrom(shell._shell.gameObject, tortoise.shellPosition, 0.125f);
		shell._owner = character;

		return shell;
	}

}
