/*
 * Property attribute whose only setting is a column count, which is one unless another count is
 * given.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute {
	public readonly int			columns		= 1;

	public EnumFlagsAttribute() {
		columns	= 1;
	}

	public EnumFlagsAttribute(int columns) {
		this.columns	= columns;
	}
}
