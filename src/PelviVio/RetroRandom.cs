/*
 * Seedable random source that keeps its own sequence apart from Unity's global generator. Each
 * draw saves the global seed, puts m_Seed in its place, draws, stores the advanced seed back in
 * m_Seed and then restores the global seed. Because the whole state is one int, it serializes
 * through Unity or JSON and later resumes the same sequence. The RangeInt and RangeFloat overloads
 * pass their Minimum and Maximum on to the numeric versions.
 */
using UnityEngine;

namespace PelviVio
{
	[System.Serializable]
	public class RetroRandom : IJsonSerializable
	{
		[SerializeField]
		private int m_Seed;

		/// <summary>
		/// The default seed is drawn from the global generator, so it depends on Unity's current
		/// random state.
		/// </summary>
		public RetroRandom() : this(Random.Range(int.MinValue, int.MaxValue))
		{}
		public RetroRandom(int seed)
		{
			m_Seed = seed;
		}

		public int Seed { get { return m_Seed; } set { m_Seed = value; } }

		public float Value { get {
			int preRolled = Random.seed;
				Random.seed = m_Seed;
				float current = Random.value;
				// Storing the advanced seed makes the next draw differ; restoring preRolled leaves
				// other users of Random unaffected.
				m_Seed = Random.seed;
				Random.seed = preRolled;
				return current;
			}
		}

		public Vector2 OnUnitCircle { get { return PointOnCircle(1.0f); } }
		public Vector3 OnUnitSphere { get { return PointOnSphere(1.0f); } }
		public Vector2 InUnitCircle { get { return PointInCircle(0f, 1f); } }
		public Vector3 InUnitSphere { get { return PointInSphere(0f, 1f); } }

		public int Range(RangeInt range)
		{
			return Range(range.Minimum, range.Maximum);
		}

		public int Range(int min, int max)
		{
			int preRolled = Random.seed;
			Random.seed = m_Seed;
			// Unity's integer Range excludes max, so Range(0, 3) yields 0, 1 or 2.
			int current = Random.Range(min, max);
			m_Seed = Random.seed;
			Random.seed = preRolled;
			return current;
		}

		public float Range(RangeFloat range)
		{
			return Range(range.Minimum, range.Maximum);
		}

		public float Range(float min, float max)
		{
			int preRolled = Random.seed;
			Random.seed = m_Seed;
			// Unity's float Range includes both ends.
			float current = Random.Range(min, max);
			m_Seed = Random.seed;
			Random.seed = preRolled;
			return current;
		}

		public Vector2 PointInCircle(RangeFloat range)
		{
			return PointInCircle(range.Minimum, range.Maximum);
		}

		public Vector2 PointInCircle(float inner, float outer)
		{
			int preRolled = Random.seed;
			Random.seed = m_Seed;
			// Radius is uniform in length, not area: with inner 0 and outer 1, half the points
			// fall within radius 0.5, which covers a quarter of the area.
			float r = Random.Range(inner, outer);
			// Radius is drawn before angle, and swapping the draws would change the points a given
			// seed produces.
			float p = Random.Range(0f, Mathf.PI * 2f);
			m_Seed = Random.seed;
			Random.seed = preRolled;
			return new Vector2(r * Mathf.Cos(p), r * Mathf.Sin(p));
		}

		public Vector2 PointOnCircle(float radius)
		{
			int preRolled = Random.seed;
			Random.seed = m_Seed;
			float p = Random.Range(0f, Mathf.PI * 2f);
			m_Seed = Random.seed;
			Random.seed = preRolled;
			return new Vector2(radius * Mathf.Cos(p), radius * Mathf.Sin(p));
		}

		public Vector3 PointInSphere(RangeFloat range)
		{
			return PointInSphere(range.Minimum, range.Maximum);
		}

		public Vector3 PointInSphere(float inner, float outer)
		{
			int preRolled = Random.seed;
			Random.seed = m_Seed;
			float r = Random.Range(inner, outer);
			// Rotating forward by a random rotation gives a unit direction, which r then scales.
			Quaternion random = Random.rotation;
			m_Seed = Random.seed;
			Random.seed = preRolled;
			return random * Vector3.forward * r;
		}

		public Vector3 PointOnSphere(float radius)
		{
			int preRolled = Random.seed;
			Random.seed = m_Seed;
			Quaternion random = Random.rotation;
			m_Seed = Random.seed;
			Random.seed = preRolled;
			return random * Vector3.forward * radius;
		}

		public override string ToString()
		{
			return "Seed: " + m_Seed;
		}

		public void FromJsonObject(JsonObject obj)
		{
			if(obj == null)
				throw new System.ArgumentNullException("obj");
			m_Seed = obj.Get("seed", 0);
		}

		public JsonObject ToJsonObject()
		{
			// Only the seed is written, and since it is the entire state, a round trip through
			// FromJsonObject resumes the same sequence.
			return new JsonObject
			{
				{ "seed", m_Seed }
			};
		}
	}
}
