/*
 * Supplies the spline path with a Catmull-Rom curve through the start widget, each intermediate
 * transform and the end widget, and returns null until both widgets are assigned.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UICatmullPath : UISplinePath
{
    public Transform[] intermediatePoints;

    protected override Vector3[] GetPoints (int steps)
    {
        if (startWidget == null || endWidget == null)
        {
            return null;
        }

        List<Vector3> points = new List<Vector3>();
        points.Add(startWidget.transform.position);
        for (int i = 0; i < intermediatePoints.Length; i++)
        {
            points.Add(intermediatePoints[i].position);
        }
        points.Add(endWidget.transform.position);
        Vector3[] catmull = bbPolyLineUtility.CatmullRomSpline(points.ToArray(), steps, false);

        var local = transform;
        for (int i = 0; i < catmull.Length; i++)
        {
            // The curve is built from world positions, but the base class draws these points in
            // this transform's own coordinate system.
            catmull[i] = local.InverseTransformPoint(catmull[i]);
        }
        
        return catmull;
    }
}
