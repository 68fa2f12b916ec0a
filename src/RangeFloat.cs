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

		public float Minimum { get { return m_Minimum; } }
		public float Maximum { get { return m_Maximum; } }
	}
}
