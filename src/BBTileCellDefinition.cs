/*
 * Holds the prefabs for one adjacency pattern. GetVariant returns the prefab at an index, a random
 * one for -1, and null for any other out-of-range index or an empty list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


[Serializable]
public class BBTileCellDefinition {
	public int							adjacencyHash;
	public List<GameObject>				variants;

	public GameObject GetVariant(int variant) {
		if (variants == null || variants.Count == 0 || variant < -1 || variant >= variants.Count) {
			return null;
		}
		if (variant < 0) {
			return variants[UnityEngine.Random.Range(0, variants.Count)];
		}
		return variants[variant];
	}
}
