/*
 * Builds one mesh of flat quads, one per segment whose points array holds exactly two transforms,
 * with each quad turned to face the main camera. OnEnable caches the MeshFilter and Camera.main,
 * then rebuilds once. UpdateMesh runs UpdateSegment for each segment, which appends a quad in this
 * object's local space to a shared SegmentMesh. WriteToMesh then replaces the filter's mesh
 * contents. The mesh is rebuilt only from OnEnable, so the quads face the way the camera looked at
 * that moment.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter)), ExecuteInEditMode]
public class LineSegments : MonoBehaviour
{
    /// <summary>
    /// Per-segment settings; width and uLength are multiplied by the component-wide values of the
    /// same name.
    /// </summary>
    [System.Serializable]
    public class Segment
    {
        public Transform[] points;

        public float width;
        public float uLength;
    }

    /// <summary>
    /// Accumulates vertex, triangle and UV arrays across quads before they are written to a Mesh in
    /// one pass.
    /// </summary>
    public class SegmentMesh
    {
        public Vector3[]    vertices;
        public int[]        triangles;
        public Vector2[]    uv;

        public void WriteToMesh(Mesh mesh)
        {
            // Clear runs before new arrays are assigned, so old triangle indices never refer to a
            // vertex array of a different size.
            mesh.Clear();
            mesh.vertices   = this.vertices;
            mesh.triangles  = this.triangles;
            mesh.uv         = this.uv;
            // Normals are computed from the triangles just assigned, so the quads need no explicit
            // normal data.
            mesh.RecalculateNormals();
        }

        /// <summary>
        /// Appends geometry and silently ignores the call if vertex and UV counts differ or the
        /// index count is not a multiple of three. The first call adopts the passed arrays
        /// themselves rather than copies.
        /// </summary>
        public void AddMesh(Vector3[] newVertices, int[] newTriangles, Vector2[] newUv)
        {
            if (newVertices.Length != newUv.Length || newTriangles.Length % 3 != 0)
                return;

            int offset = 0;

            // On the first call offset stays 0, so the first quad's indices are used as given.
            if (vertices == null)
            {
                vertices = newVertices;
            }
            else
            {
                offset = vertices.Length;
                System.Array.Resize(ref vertices, offset + newVertices.Length);
                newVertices.CopyTo(vertices, offset);
            }

            if (uv == null)
            {
                uv = newUv;
            }
            else
            {
                var uvOffset = uv.Length;
                System.Array.Resize(ref uv, uvOffset + newUv.Length);
                newUv.CopyTo(uv, uvOffset);
            }
            
            if (triangles == null)
            {
                triangles = newTriangles;
            }
            else
            {
                var triOffset = triangles.Length;

                for (int i = 0; i < newTriangles.Length; i++)
                {
                    // Shifts the new indices by the earlier vertex count, writing into the
                    // caller's array. For the second quad, offset 4 turns 0,1,2,1,3,2 into
                    // 4,5,6,5,7,6.
                    newTriangles[i] += offset;
                }

                triOffset = triangles.Length;
                System.Array.Resize(ref triangles, triOffset + newTriangles.Length);
                newTriangles.CopyTo(triangles, triOffset);
            }
        }
    }

    public Segment[]    segments;

    public float        width;
    public float        uLength;

    private MeshFilter meshFilter;

    private Camera gameCamera;

    void OnEnable()
    {
        meshFilter      = GetComponent<MeshFilter>();
        gameCamera      = Camera.main;
        UpdateMesh();
    }

    void Update()
    {
    }

    private void UpdateMesh()
    {
        var segmentMesh = new SegmentMesh();
        foreach (Segment segment in segments)
        {
            // Segments with any other number of points are skipped and add no geometry.
            if (segment.points.Length == 2)
                UpdateSegment(segment, segmentMesh);
        }

        // Gives the filter a mesh to write into when it has none.
        if (meshFilter.sharedMesh == null)
            meshFilter.sharedMesh = new Mesh();

        segmentMesh.WriteToMesh(meshFilter.mesh);
    }

    /// <summary>
    /// Ends are moved into this object's local space and the quad is offset half the width to each
    /// side, perpendicular to both the segment and the camera forward. For example, length 4,
    /// localWidth 0.5 and a combined uLength of 2 give u = 4 / 0.5 / 2 = 4 along the quad, while v
    /// runs 0 to 1 across it.
    /// </summary>
    private void UpdateSegment(Segment segment, SegmentMesh segmentMesh)
    {
        Vector3[] vertices   = new Vector3[4];
        Vector2[] uv         = new Vector2[4];
        int[]     triangles  = new int[6];

        Vector3 p1     = transform.InverseTransformPoint(segment.points[0].position);
        Vector3 p2     = transform.InverseTransformPoint(segment.points[1].position);
        Vector3 segVec = p2 - p1;

        float   length = segVec.magnitude;
        float   localWidth     = segment.width * width;
        
        float   uvLength       = 0f;

        // Normalizing makes the cross product's length depend only on the angle to the camera,
        // before it is scaled by the half width.
        segVec /= length;

        Vector3 forward = gameCamera.transform.forward;
        Vector3 outwards = Vector3.Cross(segVec, forward) * localWidth * 0.5f;

        vertices[0] = p1 + outwards;
        vertices[1] = p1 - outwards;
        vertices[2] = p2 + outwards;
        vertices[3] = p2 - outwards;

        uvLength = length / localWidth / (segment.uLength * uLength);
        uv[0] = new Vector2(0f,     0f);
        uv[1] = new Vector2(0f,     1f);
        uv[2] = new Vector2(uvLength, 0f);
        uv[3] = new Vector2(uvLength, 1f);

        // Triangles 0-1-2 and 1-3-2 share the edge 1-2 and together cover the quad.
        triangles[0] = 0;
        triangles[1] = 1;
        triangles[2] = 2;
        triangles[3] = 1;
        triangles[4] = 3;
        triangles[5] = 2;

        segmentMesh.AddMesh(vertices, triangles, uv);
    }

}
