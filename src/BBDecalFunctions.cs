using UnityEngine;
using System.Linq;

public static class BBDecalFunctions
{
    public const float EPSILON = 0.001f;

    /// Returns the baycentric coordinates of a 3D vertex given 3 other vertices that form a triangle.
    /// @param point The point to transform to baycentric coordinates
    /// @param v1 Vertex 1 of the triangle to tranform the coordinates into
    /// @param v2 Vertex 2 of the triangle to tranform the coordinates into
    /// @param v3 Vertex 3 of the triangle to tranform the coordinates into
    public static Vector3 BarycentricCoordinate(Vector3 point, Vector3 v1, Vector3 v2, Vector3 v3)
    {

        // Each result is an area ratio. Components are unsigned magnitudes, so a point outside the
        // triangle gives a sum above 1. A degenerate triangle divides by zero.
        float denom = Vector3.Cross(v2 - v3, v3 - v1).magnitude;
        // a pairs with the opposite vertex v3, b with v1 and c with v2; the order does not follow
        // v1, v2, v3.
        float a = Vector3.Cross(v1 - point, v2 - point).magnitude / denom;
        float b = Vector3.Cross(v2 - point, v3 - point).magnitude / denom;
        float c = Vector3.Cross(v3 - point, v1 - point).magnitude / denom;
        return new Vector3(a, b, c);
    }

    public static BBDecalTriangle[] ClipDecalTriangles(Plane plane, BBDecalTriangle[] triangles)
    {
        if(triangles.Length == 0)
        {
            return triangles;
        }

        // Clipping a triangle yields at most two triangles, so three slots per input is more than
        // enough; the array is trimmed at the end.
        BBDecalTriangle[] results = new BBDecalTriangle[triangles.Length * 3]; //Maximum amount of triangles that could result from clipping.
        int numResults = 0;

        foreach (BBDecalTriangle triangle in triangles)
        {
            bool[] sides;
            int sideCount = triangle.Sides(plane, out sides);
            // The count is of vertices on the negative side. 0 drops the triangle and 3 keeps it
            // whole, so the negative side is what is kept.
            if (sideCount == 0)
            {
                continue; //Skip this one.
            }

            if (sideCount == 3)
            {
                results[numResults++] = triangle; //Add this one.
            }
            else
            {
                BBDecalVertex[] verts;
                // Two kept vertices plus two intersections form a quad. One kept vertex plus two
                // intersections form a triangle.
                if (sideCount == 2)
                {
                    verts = new BBDecalVertex[4];
                }
                else
                {
                    verts = new BBDecalVertex[3];
                }
                int numVerts = 0;
                for (int i = 0; i < 3; i++)
                {
                    //Find out if v1 is left and prev is right
                    int next = (i == 0) ? 2 : i - 1;

                    if (!sides[i])
                    {
                        var v1 = triangle.verts[i];
                        var v2 = triangle.verts[next];

                        if (sides[next])
                        {
                            var delta = v2.position - v1.position;
                            var magnitude = delta.magnitude;
                            // The ray direction is normalised, so the raycast distance divided by
                            // the edge length gives the lerp factor between 0 and 1.
                            delta /= magnitude;
                            Ray ray = new Ray(v1.position, delta);

                            float dist = 0f;
                            plane.Raycast(ray, out dist);
                            var intersect = BBDecalVertex.Lerp(v1, v2, dist / magnitude);
                            verts[numVerts++] = intersect;
                        }

                        verts[numVerts++] = triangle.verts[i];
                    }
                    else if (!sides[next]) // Edge clipped, add in intersection point with the plane
                    {
                        var v1 = triangle.verts[next];
                        var v2 = triangle.verts[i];

                        var delta = v2.position - v1.position;
                        var magnitude = delta.magnitude;
                        delta /= magnitude;
                        Ray ray = new Ray(v1.position, delta);

                        float dist = 0f;
                        plane.Raycast(ray, out dist);
                        var intersect = BBDecalVertex.Lerp(v1, v2, dist / magnitude);
                        verts[numVerts++] = intersect;
                    }
                }
                if (verts.Length == 3) //Triangle
                {
                    results[numResults++] = new BBDecalTriangle(verts[0], verts[1], verts[2], triangle.sourceRenderer);
                }
                else //Quad , make shortest distance between corners
                {
                    // The quad is split along its shorter diagonal to avoid thin slivers.
                    if ((verts[0].position - verts[2].position).sqrMagnitude < (verts[1].position - verts[3].position).sqrMagnitude)
                    {
                        results[numResults++] = new BBDecalTriangle(verts[0], verts[1], verts[2], triangle.sourceRenderer);
                        results[numResults++] = new BBDecalTriangle(verts[2], verts[3], verts[0], triangle.sourceRenderer);
                    }
                    else
                    {
                        results[numResults++] = new BBDecalTriangle(verts[3], verts[0], verts[1], triangle.sourceRenderer);
                        results[numResults++] = new BBDecalTriangle(verts[1], verts[2], verts[3], triangle.sourceRenderer);
                    }
                }
            }
        }
        System.Array.Resize(ref results, numResults);
        return results;
    }

    //Equivalent of MathsUtil.Distance, but recreated here so that it is still available from the SDK.
    public static Vector3 DistancePointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
    {
        var magnitude = Vector3.Distance(lineEnd, lineStart);

        // Projection factor along the line. It is not clamped, so the result can lie beyond either
        // end, and a zero-length line divides by zero.
        float tVal = ((point.x - lineStart.x) * (lineEnd.x - lineStart.x) + (point.y - lineStart.y) * (lineEnd.y - lineStart.y) + (point.z - lineStart.z) * (lineEnd.z - lineStart.z)) / (magnitude * magnitude);

        return Vector3.Lerp(lineStart, lineEnd, tVal);
    }

    //MathsUtil versions of the below functions, but without EDITOR_DECAL_METHODS tags.
    static bool InRange(float val, float range_min, float range_max)
    {
        // Inclusive range test widened by EPSILON at both ends.
        return val + EPSILON >= range_min && val - EPSILON <= range_max;
    }

    static float Vector2Cross(Vector2 v1, Vector2 v2)
    {
        return (v1.x * v2.y) - (v1.y * v2.x);
    }

    /// Inverts a bilinear interpolation: finds (s, t) with
    /// p = (1-s)(1-t) p0 + s(1-t) p1 + (1-s)t p2 + st p3, using x and y only.
    /// Returns how many solutions lie in the quad (s and t within 0..1, widened by EPSILON): 0, 1
    /// or 2. uv1 holds the first found and uv2 the second; unused ones are zero.
    public static int InverseBilerp(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p, out Vector2 uv1, out Vector2 uv2)
    {
        uv1 = Vector2.zero;
        uv2 = Vector2.zero;

        // p - p0 = s e + t f + s t g; crossing with (f + s g) removes t and leaves a quadratic in
        // s: a s^2 + b s + c = 0.
        Vector2 e = p1 - p0;
        Vector2 f = p2 - p0;
        Vector2 g = p0 - p1 - p2 + p3;
        Vector2 h = p - p0;

        float a = Vector2Cross(e, g);
        float b = Vector2Cross(e, f) - Vector2Cross(h, g);
        float c = Vector2Cross(f, h);

        float[] roots;
        if (Mathf.Abs(a) < EPSILON * EPSILON)
        {
            // A parallelogram (or near one): the equation is linear.
            if (Mathf.Abs(b) < EPSILON * EPSILON)
            {
                return 0;
            }
            roots = new float[] { -c / b };
        }
        else
        {
            float discriminant = b * b - 4f * a * c;
            if (discriminant < 0f)
            {
                return 0;
            }
            float root = Mathf.Sqrt(discriminant);
            roots = new float[] { (-b - root) / (2f * a), (-b + root) / (2f * a) };
        }

        int count = 0;
        for (int i = 0; i < roots.Length; i++)
        {
            float s = roots[i];
            // Solve h - s e = t (f + s g) on the axis where f + s g is larger.
            Vector2 d = f + g * s;
            float t;
            if (Mathf.Abs(d.x) > Mathf.Abs(d.y))
            {
                t = (h.x - s * e.x) / d.x;
            }
            else if (Mathf.Abs(d.y) > 0f)
            {
                t = (h.y - s * e.y) / d.y;
            }
            else
            {
                continue;
            }

            if (!InRange(s, 0f, 1f) || !InRange(t, 0f, 1f))
            {
                continue;
            }

            // A double root is one solution.
            if (count == 1 && Approximately(uv1.x - s, 0f) && Approximately(uv1.y - t, 0f))
            {
                continue;
            }

            if (count == 0)
            {
                uv1 = new Vector2(s, t);
            }
            else
            {
                uv2 = new Vector2(s, t);
            }
            count++;
        }
        return count;
    }

    // Returns true if f is approximately equal to target.
    public static bool Approximately(float f, float target)
    {
        // Compares absolute values, so -x and x count as approximately equal.
        return Mathf.Abs(Mathf.Abs(f) - Mathf.Abs(target)) < EPSILON;
    }
}
