/*
 * Extension methods giving the straight-line distance from a transform to a point or to another
 * transform, in world space or between raw local positions.
 */
using UnityEngine;

namespace PelviVio
{
	public static class TransformLinq
	{
		public static float Distance(this Transform transform, Vector3 worldPosition)
		{
			return Vector3.Distance(transform.position, worldPosition);
		}

		public static float Distance(this Transform transform, Transform other)
		{
			return Vector3.Distance(transform.position, other.position);
		}

		public static float LocalDistance(this Transform transform, Vector3 localPosition)
		{
			return Vector3.Distance(transform.localPosition, localPosition);
		}

		public static float LocalDistance(this Transform transform, Transform other)
		{
			// Local positions are relative to each transform's own parent, so this is a true
			// distance only when both transforms share a parent.
			return Vector3.Distance(transform.localPosition, other.localPosition);
		}
	}
}
