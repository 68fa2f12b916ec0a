using System;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif


[ExecuteInEditMode]
public class UIBezierPath : UISplinePath
{
	public float startHandle;
	public float endHandle;
	public float startHandleScale = 0.3f;
	public float endHandleScale = 0.3f;
	
	private Vector3[] points;

	protected override Vector3[] GetPoints(int steps)
	{
		if (startWidget == null || endWidget == null)
		{
			return null;
		}

		Vector3[] controlPoints = new Vector3[4];
		controlPoints[0] = startWidget.transform.position;
		controlPoints[3] = endWidget.transform.position;
		
		Vector3 difference = controlPoints[3] - controlPoints[0];
		difference.Normalize();
		Vector3 perp = difference;
		var x = perp.x;
		perp.x = perp.y;
		perp.y = -x;
		controlPoints[1] = controlPoints[0] + difference * startHandleScale + perp * startHandle;;
		controlPoints[2] = controlPoints[3] - difference * endHandleScale + perp * endHandle;;

		if (points == null || points.Length != steps + 1)
		{
			points = new Vector3[steps + 1];
		}
		bbPolyLineUtility.BezierSplineSegment(points, 0, 0, controlPoints, steps, false);
		var tLocal = transform;
		for (int i = 0; i < points.Length; i++)
		{
			points[i] = tLocal.InverseTransformPoint(points[i]);
		}
		return points;
	}
}
