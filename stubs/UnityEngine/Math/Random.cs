// Stand-in for the engine's Random: a deterministic generator whose whole state is the readable `seed`.
using System;

namespace UnityEngine
{
	public static class Random
	{
		const int StartSeed = 0x2545F491;

		// Each draw advances the state, so reading seed gives the current place in the sequence and
		// writing it back later resumes from there.
		static int state = StartSeed;

		static Random()
		{
			Engine.Resetting += () => state = StartSeed;
		}

		public static int seed
		{
			get { return state; }
			set { state = value; }
		}

		// Weyl step then an integer mix: any 32-bit state is valid.
		static uint Next()
		{
			unchecked
			{
				state += (int)0x9E3779B9;
				uint z = (uint)state;
				z = (z ^ (z >> 16)) * 0x85EBCA6Bu;
				z = (z ^ (z >> 13)) * 0xC2B2AE35u;
				return z ^ (z >> 16);
			}
		}

		// 0..1, both ends included.
		public static float value
		{
			get { return (Next() >> 8) / 16777215f; }
		}

		// Max is excluded; when max <= min, min is returned.
		public static int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			ulong span = (ulong)((long)max - min);
			return (int)(min + (long)((Next() * span) >> 32));
		}

		// Both ends included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float a = Range(0f, Mathf.PI * 2f);
				float r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); }
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = Range(0f, Mathf.PI * 2f);
				float r = Mathf.Sqrt(value);
				return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a));
			}
		}

		// Uniformly spread rotation from three draws.
		public static Quaternion rotation
		{
			get
			{
				float u1 = value;
				float u2 = Range(0f, Mathf.PI * 2f);
				float u3 = Range(0f, Mathf.PI * 2f);
				float a = Mathf.Sqrt(1f - u1);
				float b = Mathf.Sqrt(u1);
				return Quaternion.Normalize(new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3)));
			}
		}
	}
}
