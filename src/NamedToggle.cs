/*
 * Property attribute holding the labels for true and false, an expanded flag, a font size and a
 * font style. falseName defaults to empty, expanded to true and the size to 0.
 */
using UnityEngine;

public class NamedToggle : PropertyAttribute {
	public readonly string		trueName;
	public readonly string		falseName;
	public readonly int			fontSize;
	public readonly bool		expanded;
	public readonly FontStyle	fontStyle;

	public NamedToggle(string trueName, string falseName = "", bool expanded = true, int fonstSize = 0, FontStyle fontStyle = FontStyle.Normal) {
		this.trueName	= trueName;
		this.falseName	= falseName;
		this.expanded	= expanded;
		fontSize		= fonstSize;
		this.fontStyle	= fontStyle;
	}
}
