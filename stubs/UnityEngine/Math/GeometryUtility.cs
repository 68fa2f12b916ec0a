// Stand-in for the engine's GeometryUtility: bounds against a set of planes.
namespace UnityEngine
{
	public static class GeometryUtility
	{
		// True unless the box lies wholly behind one of the planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal, e = bounds.extents;
				float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
				if (p.GetDistanceToPoint(bounds.center) < -r) return false;
			}
			return true;
		}
	}
}
