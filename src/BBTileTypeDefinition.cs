/*
 * Describes one tile type: its kind, its debug drawing settings, and the cell definitions that
 * GetTile selects by adjacency hash.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


[Serializable]
public class BBTileTypeDefinition : object {
	public string						 name;
	public int							 hash					{ get { return Animator.StringToHash(name); } }

	public BBTileSetType				 tileSetType;

	[SerializeField]
	private DebugDrawType				_debugDrawType;
	public DebugDrawType				 debugDrawType			{ get { return _debugDrawType; } }
	[SerializeField]
	private Color						_debugColor;

	/// <summary>
	/// A colour with zero alpha is replaced once by a random opaque colour seeded from the name,
	/// which reseeds Unity's global random generator.
	/// </summary>
	public Color						 debugColor				{ get { 
			if (_debugColor.a == 0) { 
				UnityEngine.Random.seed	= name.GetHashCode();
				_debugColor				= new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, 1.0f);
			}
			return _debugColor; 
		} 
	}
	[SerializeField]
	private float						 _debugSize				= 0.8f;
	public float						 debugSize				{ get { return _debugSize; } }

	public List<BBTileCellDefinition>	tiles;

	/// <summary>
	/// Basic types ignore the hash and return the first definition. Other types return the first
	/// definition whose hash matches, or null if none does.
	/// </summary>
	public BBTileCellDefinition GetTile(int adjacencyHash) {
		if (tileSetType == BBTileSetType.Basic) {
			return tiles[0];
		}
		return tiles.Find(t=>t.adjacencyHash == adjacencyHash);
	}
}
