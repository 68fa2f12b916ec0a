/*
 * Asset holding named shapes, each with a min/max range and sparse per-vertex position deltas that
 * Flex scales by a value and adds to the base vertices.
 */
using UnityEngine;

public class FlexData : ScriptableObject {
	public FlexShape[]			shapes;

	public void Clear() {
		shapes		= null;
	}

	[System.Serializable]
	public class FlexShape {
		public string			name;
		public float			min;
		public float			max			= 1;
		public FlexDelta[]		deltas;

		/// <summary>
		/// Unlike the field initializer, this constructor sets max to 0.
		/// </summary>
		public FlexShape(string argName) {
			name	= argName;
			min		= 0;
			max		= 0;
		}
	}
	
	[System.Serializable]
	public class FlexDelta {
		public float			x = 0;
		public float			y = 0;
		public float			z = 0;
		public float			d = 0;
		public int				index;

		public FlexDelta(float newX, float newY, float newZ, int newIndex) {
			x	= newX;
			y	= newY;
			z	= newZ;
			// d is the length of the delta, so (3, 4, 0) gives 5.
			d	= Mathf.Sqrt(newX*newX+newY*newY+newZ*newZ);
			index = newIndex;
		}
	}
	
}
