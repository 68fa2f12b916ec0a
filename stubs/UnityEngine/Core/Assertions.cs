// Stand-in for the engine's assertions: a failed one throws.
using System;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message) : base(message) { }
	}

	/// <summary>
	/// Unlike Unity's, these calls are never compiled out of release builds.
	/// </summary>
	public static class Assert
	{
		public static void IsTrue(bool condition, string message = null) { if (!condition) throw new AssertionException(message ?? "Value was False"); }
		public static void IsNotNull(object value, string message = null) { if (value == null || value is Object o && o == null) throw new AssertionException(message ?? "Value was Null"); }
	}
}
