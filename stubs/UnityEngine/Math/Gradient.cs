// Stand-in for the engine's Gradient: colour and alpha keys blended linearly.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	[Serializable]
	public class Gradient
	{
		GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		/// <summary>
		/// Nothing in this stub changes the keys, so with the default keys Evaluate gives opaque
		/// white at every time. Unity's Gradient takes its keys through SetKeys, colorKeys and
		/// alphaKeys.
		/// </summary>
		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = m_ColorKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n - 1 && time > m_ColorKeys[i + 1].time)
				{
					i++;
				}
				GradientColorKey a = m_ColorKeys[i];
				GradientColorKey b = m_ColorKeys[Math.Min(i + 1, n - 1)];
				float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 0f;
				c = Color.Lerp(a.color, b.color, t);
			}
			int m = m_AlphaKeys.Length;
			if (m > 0)
			{
				int i = 0;
				while (i < m - 1 && time > m_AlphaKeys[i + 1].time)
				{
					i++;
				}
				GradientAlphaKey a = m_AlphaKeys[i];
				GradientAlphaKey b = m_AlphaKeys[Math.Min(i + 1, m - 1)];
				float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 0f;
				c.a = Mathf.Lerp(a.alpha, b.alpha, t);
			}
			else
			{
				c.a = 1f;
			}
			return c;
		}
	}
}
