/*
 * ScriptableObject asset holding named color targets, where each target lists colors paired with
 * indices that ColorMorph uses to reach into the mesh color array.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorMorphData : ScriptableObject {
	public List<ColorMorphTarget>		targets;

	public void Clear() {
		// This sets the list to null rather than emptying it, so readers must handle a null
		// targets list.
		targets		= null;
	}

	[System.Serializable]
	public class ColorData {
		public Color		color;
		public int			index;
		
		public ColorData(Color color, int newIndex) {
			this.color	= color;
			index		= newIndex;
		}
	}

	[System.Serializable]
	public class ColorMorphTarget {
		public string					name;
		public List<ColorData>			data;

		public ColorMorphTarget(string name) {
			this.name	= name;
			data		= new List<ColorData>();
		}
	}

}
