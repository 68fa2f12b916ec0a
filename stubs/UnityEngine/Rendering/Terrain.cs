// Stand-in for the engine's Terrain and static batching: a terrain here has no height map (flat at its own height), and batching, a drawing optimisation, has nothing to do.
using System.Linq;

namespace UnityEngine
{
	public class Terrain : Behaviour
	{
		// The first active, enabled terrain; null when the scene has none.
		public static Terrain activeTerrain { get { return FindObjectsOfType<Terrain>().FirstOrDefault(); } }

		// Height of the ground under the point, relative to the terrain's position: flat, so 0.
		public float SampleHeight(Vector3 worldPosition) { return 0f; }
	}

	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
	}
}
