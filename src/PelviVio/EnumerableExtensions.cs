/*
 * Sum, Min and Max over sequences, each done in a single foreach pass with a running value. Min
 * and Max start from a sentinel rather than the first element, so an empty sequence returns that
 * sentinel instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace PelviVio
{
	public static class EnumerableExtensions
	{
		public static float Sum<T>(this IEnumerable<T> enumerable, Func<T, float> selector)
		{
			float sum = 0;

			foreach(var element in enumerable)
			{
				sum += selector(element);
			}

			return sum;
		}

		public static int Sum<T>(this IEnumerable<T> enumerable, Func<T, int> selector)
		{
			int sum = 0;

			foreach(var element in enumerable)
			{
				sum += selector(element);
			}

			return sum;
		}

		/// <summary>
		/// Empty input returns int.MaxValue.
		/// </summary>
		public static int Min(this IEnumerable<int> enumerable)
		{
			int min = int.MaxValue;

			foreach(var t in enumerable)
			{
				if(t < min)
				{
					min = t;
				}
			}

			return min;
		}

		/// <summary>
		/// Empty input returns int.MinValue.
		/// </summary>
		public static int Max(this IEnumerable<int> enumerable)
		{
			int max = int.MinValue;

			foreach(var t in enumerable)
			{
				if(t > max)
				{
					max = t;
				}
			}

			return max;
		}

		public static float Min(this IEnumerable<float> enumerable)
		{
			// The start value is int.MaxValue converted to float, 2147483648, and an empty
			// sequence returns that number.
			float min = int.MaxValue;

			foreach(var t in enumerable)
			{
				if(t < min)
				{
					min = t;
				}
			}

			return min;
		}

		public static float Max(this IEnumerable<float> enumerable)
		{
			// The start value is int.MinValue converted to float, -2147483648, and an empty
			// sequence returns it.
			float max = int.MinValue;

			foreach(var t in enumerable)
			{
				if(t > max)
				{
					max = t;
				}
			}

			return max;
		}
	}
}
