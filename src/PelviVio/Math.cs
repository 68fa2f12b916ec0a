/*
 * Static numeric helpers: Compare evaluates a CompareOperator on two ints or two floats, and four
 * functions round a value down or up to a multiple of a factor. The float Compare treats values
 * within 0.0001 as equal for EqualTo and NotEqualTo, while its ordering operators compare exactly.
 * Operators not in the switch raise InvalidEnumArgumentException.
 */
using System;
using System.ComponentModel;
using UnityEngine;

namespace PelviVio
{
	public static class Math
	{
		private const float _EPSILON = 0.0001f;

		/// <summary>
		/// Compare the specified valueA and valueB using a CompareOperator.
		/// </summary>
		/// <param name="valueA">Value A.</param>
		/// <param name="valueB">Value B.</param>
		/// <param name="op">CompareOperator.</param>
		public static bool Compare(int valueA, int valueB, CompareOperator op)
		{
			switch (op)
			{
				case CompareOperator.NotEqualTo:			
					return (valueA != valueB);
				case CompareOperator.LessThan:				
					return (valueA < valueB);
				case CompareOperator.LessThanOrEqualTo:		
					return (valueA <= valueB);
				case CompareOperator.GreatherThanOrEqualTo:	
					return (valueA >= valueB);
				case CompareOperator.GreaterThan:			
					return (valueA > valueB);
				case CompareOperator.EqualTo:				
					return (valueA == valueB);
			}
			
			throw new InvalidEnumArgumentException("op", (int)op, typeof(CompareOperator));
		}

		/// <summary>
		/// Compare the specified valueA and valueB using a CompareOperator.
		/// </summary>
		/// <param name="valueA">Value A.</param>
		/// <param name="valueB">Value B.</param>
		/// <param name="op">CompareOperator.</param>
		public static bool Compare(float valueA, float valueB, CompareOperator op)
		{
			switch (op)
			{
			case CompareOperator.NotEqualTo:			
				// Example: 1.00005 and 1.0 differ by 0.00005, so NotEqualTo is false and EqualTo
				// is true. A difference exactly equal to _EPSILON counts as neither equal nor not
				// equal.
				return (Mathf.Abs(valueA - valueB) > _EPSILON);
			case CompareOperator.LessThan:				
				return (valueA < valueB);
			case CompareOperator.LessThanOrEqualTo:		
				return (valueA <= valueB);
			case CompareOperator.GreatherThanOrEqualTo:	
				return (valueA >= valueB);
			case CompareOperator.GreaterThan:			
				return (valueA > valueB);
			case CompareOperator.EqualTo:				
				return (Mathf.Abs(valueA - valueB) < _EPSILON);
			}
			
			throw new InvalidEnumArgumentException("op", (int)op, typeof(CompareOperator));
		}

		public static float FloorToNearest(float value, float factor)
		{
			// Example: FloorToNearest(7.3, 2.5) = floor(2.92) * 2.5 = 5; a factor of 0 yields NaN.
			return Mathf.Floor(value / factor) * factor;
		}

		public static float CeilToNearest(float value, float factor)
		{
			// CeilToNearest(7.3, 2.5) = ceil(2.92) * 2.5 = 7.5. Negative values round toward
			// positive infinity, so (-7.3, 2.5) gives ceil(-2.92) * 2.5 = -5.
			return Mathf.Ceil(value / factor) * factor;
		}

		public static int FloorToNearestInt(float value, int factor)
		{
			// Because value is a float, value / factor is float division, so
			// FloorToNearestInt(7.3, 2) = 3 * 2 = 6. A factor of 0 makes the quotient infinite or
			// NaN before the int conversion.
			return Mathf.FloorToInt(value / factor) * factor;
		}

		public static int CeilToNearestInt(float value, int factor)
		{
			// Example: CeilToNearestInt(7.3, 2) = ceil(3.65) * 2 = 8.
			return Mathf.CeilToInt(value / factor) * factor;
		}
	}
}
