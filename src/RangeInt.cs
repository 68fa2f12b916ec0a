using System;
using UnityEngine;

namespace PelviVio
{
	/// <summary>
	/// An integer span for RetroRandom.Range, where the maximum is exclusive.
	/// </summary>
	[Serializable]
	public struct RangeInt
	{
		[SerializeField]
		private int m_Minimum;
		[SerializeField]
		private int m_Maximum;

		public int Minimum { get { return m_Minimum; } }
		public int Maximum { get { return m_Maximum; } }
	}
}
