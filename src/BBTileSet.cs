/*
 * An asset listing tile type definitions, with one debug colour for the whole set.
 */
using System.Collections.Generic;

using UnityEngine;


public class BBTileSet : ScriptableObject {
	[SerializeField]
	protected List<BBTileTypeDefinition>	tiles;
	public Color							debugColor;
	public List<BBTileTypeDefinition>		Tiles { get { return tiles; } }
}
