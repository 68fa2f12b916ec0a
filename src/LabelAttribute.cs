/*
 * Property attribute storing a label and a tooltip, each empty unless given.
 */
using UnityEngine;

public class LabelAttribute : PropertyAttribute {
	public string				label;
	public string				tooltip;

	public LabelAttribute(string label = "", string tooltip = "") {
		this.label		= label;
		this.tooltip	= tooltip;
	}
}
