using System;
using UnityEngine;

namespace PelviVio
{
	/// <summary>
	/// A float span for RetroRandom, such as the inner and outer radius of a ring.
	/// </summary>
	[Serializable]
	public struct RangeFloat
	{
		[SerializeField]
		private float m_Minimum;
		[SerializeField]
		private float m_Maximum;

		public RangeFloat(float minimum, float maximum)
		{
			m_Minimum = minimum;
			m_Maximum = maximum;
		}

		public float Minimum { get { return m_Minimum; } }
		public float Maximum { get { return m_Maximum; } }
	}
}
