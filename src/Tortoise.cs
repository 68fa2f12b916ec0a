using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tortoise that can leave its shell as a separate object; while _shell is set the tortoise is out
/// and its own shell renderer is hidden.
/// </summary>
public class Tortoise : JBCharacter {
	[SerializeField] Renderer _shellRenderer;

	ContextItem _exitShell;
	TortoiseShell _shell;

	public Vector3 shellPosition {
		get { return _shellRenderer.transform.position; }
	}

	ContextItem exitShell {
		get {
			// Built lazily so it captures contextObject as it is at first use rather than at field
			// initialisation.
			if(_exitShell == null) {
				_exitShell = new ContextItem {
					type = ContextType.ExitShell,
					character = this,
					contextObject = contextObject
				};
			}

			return _exitShell;
		}
	}

	protected override void Awake() {
		base.Awake();

		// recalculates the context item
		_exitShell = null;
	}

	public override void ContextAction(ContextItem contextObject) {
		base.ContextAction(contextObject);

		switch (contextObject.type) {
			case ContextType.ExitShell:
				// begin exiting the tortoise shell
				_shell = TortoiseShell.ExitShell(this);

				// hide the shell renderer
				ValidateShell();
				break;
			case ContextType.EnterShell:
				// enter the shell object
				_shell.EnterShell(this);
				_shell = null;

				// show the shell renderer
				ValidateShell();
				break;
		}
	}

	void ValidateShell() {
		_shellRenderer.enabled = _shell == null;
		PushContext();
	}

	protected override List<ContextItem> FilteredContextItems () {
		var items = base.FilteredContextItems ();

		items.Add(exitShell);

		// Exiting is offered only while inside the shell and not in a bubble; the item is always
		// listed, just disabled.
		exitShell.enabled = !HasBuff<BubbleBuff>() && _shell == null;
		// Disables every item, including base ones, while the controller has input turned off.
		items.ForEach(i => i.enabled = i.enabled && controller.inputEnabled);

		return items;
	}

	public override void OnDamage(Hazard hazard) {
		base.OnDamage(hazard);

		// Damage forces the tortoise back into its shell and shows the shell renderer again.
		if(_shell != null) {
			_shell.EnterShell(this);
			_shell = null;

			// show the shell renderer
			ValidateShell();
		}
	}
}
