/*
 * Inspector attribute that carries a flags value plus a width and height for the drawer that reads
 * it.
 */
using UnityEngine;

public class FlagIntegerAttribute : PropertyAttribute {
	
	public int flags;
	public int height;
	public int width; 
	
	public FlagIntegerAttribute(int flags, int width, int height){ 
		
		this.flags = flags;
		this.width = width;
		this.height = height;
	}
}
