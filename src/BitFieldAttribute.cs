/*
 * Empty PropertyAttribute subclass with no settings, serving only as a marker on a field.
 */
using UnityEngine;

public class BitFieldAttribute : PropertyAttribute {
	public BitFieldAttribute() {
	}
}
