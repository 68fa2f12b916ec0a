/*
 * Property attribute that carries a Rect, built from four floats or copied from another Rect, for
 * a property drawer to read.
 */
using UnityEngine;
using System;

#region Curve Attribute

public class CurveAttribute : PropertyAttribute
{
	public Rect range;

	public CurveAttribute (float xMin, float yMin, float xMax, float yMax)
	{
		range = new Rect (xMin, yMin, xMax, yMax);
	}
	
	public CurveAttribute (Rect range)
	{
		this.range = new Rect (range);
	}
}
#endregion
