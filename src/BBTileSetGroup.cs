/*
 * An asset grouping tile sets. BBTileMap indexes it by a cell's tileSet number and uses Count for
 * range checks.
 */
using System.Collections.Generic;

using UnityEngine;


public class BBTileSetGroup : ScriptableObject {
	[SerializeField]
	protected List<BBTileSet>	tileSets;
	public List<BBTileSet>	TileSets	{ get { return tileSets; } }
	public int				Count		{ get { return tileSets.Count; } }

	public BBTileSet this[int i] { get { return tileSets[i]; } }

}
