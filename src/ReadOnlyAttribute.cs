/*
 * Property attribute that names another property and the boolean value compared against it. The
 * name defaults to empty and the expected value to true when not given.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute {
	public readonly string		dependsOnProperty;
	public readonly bool		expectedPropertyValue;

	public ReadOnlyAttribute() {
		dependsOnProperty		= string.Empty;
		expectedPropertyValue	= true;
	}

	public ReadOnlyAttribute(string dependsOnPropertyName) {
		dependsOnProperty		= dependsOnPropertyName;
		expectedPropertyValue	= true;
	}

	public ReadOnlyAttribute(string dependsOnPropertyName, bool expectedValue) {
		dependsOnProperty		= dependsOnPropertyName;
		expectedPropertyValue	= expectedValue;
	}
}
