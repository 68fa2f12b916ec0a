/*
 * Holds the vertex and triangle records used to build decal geometry. A vertex carries position,
 * normal, two UV sets, colour and tangent, and Lerp blends every one of them, so a point cut
 * part-way along an edge gets matching attributes. A triangle keeps three vertices, the renderer
 * they came from and an optional list of plane records. Each plane record stores, for one plane,
 * which side each vertex lies on and how many lie off the positive side. SetPlanes builds those
 * records by calling Sides against the current vertices, so the vertices must be in place first.
 */
using UnityEngine;
using System.Collections.Generic;

public class BBDecalVertex
{
    public Vector3 position;
    public Vector3 normal;
    public Vector2 uv;
    public Vector2 uv2; //Used for lightmapping
    public Color colour;
    public Vector4 tangent;

    /// <summary>
    /// Fields not passed in (normal, uv2, colour, tangent) keep their zero defaults.
    /// </summary>
    public BBDecalVertex(Vector3 inPosition, Vector2 inUv)
    {
        position = inPosition;
        uv = inUv;
    }

    /// <summary>
    /// Only the position is set; every other attribute stays zero.
    /// </summary>
    public BBDecalVertex(Vector3 inPosition)
    {
        position = inPosition;
    }

    public BBDecalVertex(Vector3 inPosition, Vector3 inNormal, Vector2 inUv, Vector2 inUv2, Color inColor, Vector4 inTangent)
    {
        position = inPosition;
        normal = inNormal;
        uv = inUv;
        uv2 = inUv2;
        colour = inColor;
        tangent = inTangent;
    }

    /// <summary>
    /// Unity's Lerp functions clamp t to 0..1, so a t outside that range returns one endpoint. For
    /// example, t = 0.25 gives a position a quarter of the way from v1 to v2, and the same applies
    /// to every attribute.
    /// </summary>
    public static BBDecalVertex Lerp(BBDecalVertex v1, BBDecalVertex v2, float t)
    {
        return new BBDecalVertex(Vector3.Lerp(v1.position, v2.position, t), Vector3.Lerp(v1.normal, v2.normal, t), Vector2.Lerp(v1.uv, v2.uv, t),Vector2.Lerp(v1.uv2, v2.uv2, t), Color.Lerp(v1.colour, v2.colour, t), Vector4.Lerp(v1.tangent, v2.tangent, t));
    }
}

public class BBDecalTriangle
{
    /// <summary>
    /// Every constructor allocates exactly three entries; Sides and AlignToNormal index 0 to 2.
    /// </summary>
    public BBDecalVertex[] verts; //Portal verts
    public MeshRenderer sourceRenderer;
    /// <summary>
    /// Stays null unless the five-argument constructor or SetPlanes fills it.
    /// </summary>
    public List<BBDecalPlane> planes; //Clipping (culling) planes.

    public BBDecalTriangle(BBDecalVertex v0, BBDecalVertex v1, BBDecalVertex v2, MeshRenderer renderer)
    {
        verts = new BBDecalVertex[3];
        verts[0] = v0;
        verts[1] = v1;
        verts[2] = v2;
        sourceRenderer = renderer;
    }

    public BBDecalTriangle(BBDecalVertex v0, BBDecalVertex v1, BBDecalVertex v2, MeshRenderer renderer, List<BBDecalPlane> planes)
    {
        verts = new BBDecalVertex[3];
        verts[0] = v0;
        verts[1] = v1;
        verts[2] = v2;
        this.planes = planes;
        sourceRenderer = renderer;
    }

    public BBDecalTriangle(Vector3 v0, Vector3 v1, Vector3 v2, MeshRenderer renderer)
    {
        verts = new BBDecalVertex[3];
        verts[0] = new BBDecalVertex(v0);
        verts[1] = new BBDecalVertex(v1);
        verts[2] = new BBDecalVertex(v2);
        sourceRenderer = renderer;
    }

    /// <summary>
    /// Plane.GetSide is true only for points strictly on the normal's side, so a vertex lying
    /// exactly on the plane counts as not on the positive side. The return value is the number of
    /// false entries, from 0 to 3. For example, sides {true, false, false} gives 2.
    /// </summary>
    public int Sides(Plane plane, out bool[] sides)
    {
        sides = new bool[3];
        int sideCount = 0;
        for (int i = 0; i < sides.Length; i++)
        {
            sides[i] = plane.GetSide(verts[i].position);
            if(!sides[i])
            {
                ++sideCount;
            }
        }
        return sideCount;
    }

    /// <summary>
    /// The face normal comes from (v0 - v1) × (v1 - v2). If it points away from alignNormal
    /// (negative dot), reversing the array swaps verts[0] and verts[2] and flips the winding. A
    /// degenerate triangle normalizes to zero, gives a dot of 0 and is left as is.
    /// </summary>
    public void AlignToNormal(Vector3 alignNormal)
    {
        var triangleNormal = Vector3.Cross(verts[0].position - verts[1].position, verts[1].position - verts[2].position).normalized;
        if (Vector3.Dot(triangleNormal, alignNormal.normalized) < 0.0f)
        {
            System.Array.Reverse(verts);
        }
    }

    /// <summary>
    /// Replaces any earlier list. Each record is a snapshot taken against the current vertices and
    /// does not follow later vertex changes.
    /// </summary>
    public void SetPlanes(Plane[] inPlanes)
    {
        planes = new List<BBDecalPlane>();
        for (int i = 0; i < inPlanes.Length; i++)
        {
            planes.Add(new BBDecalPlane(inPlanes[i], this));
        }
    }

    public class BBDecalPlane
    {
        public Plane plane;
        public bool[] sides;
        public int count;

        public BBDecalPlane(Plane plane, BBDecalTriangle triangle)
        {
            this.plane = plane;
            // Sides fills the sides array through its out parameter and returns the count of
            // vertices not on the positive side.
            this.count = triangle.Sides(plane, out sides);
        }
    }
}
