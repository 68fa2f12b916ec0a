/*
 * Property attribute holding the option strings passed as its arguments.
 */
using UnityEngine;

public class PopupListAttribute : PropertyAttribute {
	public readonly string[]	options;

	public PopupListAttribute(params string[] options) {
		this.options	= options;
	}
}
