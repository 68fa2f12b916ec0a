/*
 * Property attribute with a single flag, includeAnyTag, which is true unless passed false.
 */
using UnityEngine;

public class TagsAttribute : PropertyAttribute {
	public readonly bool		includeAnyTag;

	public TagsAttribute() {
		includeAnyTag	= true;
	}

	public TagsAttribute(bool includeAnyTag) {
		this.includeAnyTag	= includeAnyTag;
	}
}
