/*
 * Class-only attribute holding a default file name and an optional default folder, both exposed
 * read-only. ToString lists whichever of the two are non-empty.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class ScriptableObjectWizardAttribute : Attribute {
	private string				defaultFilename;
	private string				defaultFolder;

	public ScriptableObjectWizardAttribute(string defaultFilename, string defaultFolder = "") {
		this.defaultFilename	= defaultFilename;
		this.defaultFolder		= defaultFolder;
	}

	public string DefaultFilename {
		get {
			return defaultFilename;
		}
	}

	public string DefaultFolder {
		get {
			return defaultFolder;
		}
	}

	/// <summary>
	/// For example, a filename "Data" with no folder gives: ScriptableObjectWizardAttribute
	/// DefaultFilename: 'Data'.
	/// </summary>
	public override string ToString() {
		string	text	= "ScriptableObjectWizardAttribute";
		if (!string.IsNullOrEmpty(defaultFilename)) {
			text	= text + " DefaultFilename: '" + defaultFilename + "'";
		}
		if (!string.IsNullOrEmpty(defaultFolder)) {
			text	= text + " DefaultFolder: '" + defaultFolder + "'";
		}
		return text;
	}
}
