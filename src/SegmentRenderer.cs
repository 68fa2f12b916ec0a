/*
 * Turns named segments, which are lists of points carrying a per-point width, into one flat ribbon
 * mesh for the attached MeshFilter. UpdateMesh rebuilds from scratch: each enabled segment with
 * two or more points becomes a strip of two vertices per point, SegmentMesh appends every strip
 * into shared arrays with shifted triangle indices, and the result is written into a mesh owned by
 * this component. UpdateMesh runs on enable, and before every render when any segment uses
 * camera-facing normals. The string indexer looks segments up by name and, in permissive mode,
 * adds missing ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode()]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SegmentRenderer : MonoBehaviour {
    [Serializable]
    public class Segment {
        public string name;
        public bool enabled;
        /// <summary>
        /// xyz is the point's position in this object's local space; w scales the strip width at
        /// that point.
        /// </summary>
        public Vector4[] segmentPoints;
        public float baseWidth;
        public int materialIndex;
        public bool constantCrossSection;
        public bool closed;
        /// <summary>
        /// Moves the strip across its line: 0 centres it on the points, 1 puts the whole width on
        /// the negative side, -1 puts it all on the positive side.
        /// </summary>
        public float bias;

        public SegmentUVMapping uvMapping;
        public SegmentNormal normalMethod = SegmentNormal.Local;
        public Vector3 normal = Vector3.up;
        public float uLength = 1.0f;
        /// <summary>
        /// V coordinates of the two strip edges under length mapping; the default gives 0 and 1.
        /// </summary>
        public Vector2 vRange = Vector2.up;

        public Vector2 uvScale = Vector2.one;
        public Vector2 uvOffset = Vector2.zero;

        public Segment() {
            baseWidth = 1.0f;
        }

        public Segment(string name) {
            this.name = name;
            baseWidth = 1.0f;
        }

        /// <summary>
        /// Keeps the point's w width; an index outside the array, or a missing array, only logs a
        /// warning.
        /// </summary>
        public void SetPosition(int index, Vector3 position) {
            if(segmentPoints == null || segmentPoints.Length<=index || index < 0) {
                Debug.LogWarning("Segment index out of range: " + index);
                return;
            }
            segmentPoints[index].x = position.x;
            segmentPoints[index].y = position.y;
            segmentPoints[index].z = position.z;
        }

        public void SetWidth(int index, float width) {
            if (segmentPoints == null || segmentPoints.Length <= index || index < 0) {
                Debug.LogWarning("Segment index out of range: " + index);
                return;
            }
            segmentPoints[index].w = width;
        }

        public void SetWidth(float width) {
            if (segmentPoints == null) {
                return;
            }
            for (int i = 0; i < segmentPoints.Length; i++) {
                segmentPoints[i].w = width;
            }
        }

        /// <summary>
        /// Array.Resize keeps the existing points, and added points are zero, so they start with
        /// zero width.
        /// </summary>
        public void SetCount(int count) {
            if (segmentPoints == null) {
                segmentPoints = new Vector4[count];
            } else if (segmentPoints.Length != count) {
                Array.Resize(ref segmentPoints, count);
            }
        }

        /// <summary>
        /// Sums the straight distances between consecutive points, plus the closing edge when
        /// closed: (0,0,0),(3,0,0),(3,4,0) gives 7 open and 12 closed.
        /// </summary>
        public float Length {
            get {
                float length = 0;
                for (int i = 0; i < segmentPoints.Length - 1; i++) {
                    length += ((Vector3)segmentPoints[i + 1] - (Vector3)segmentPoints[i]).magnitude;
                }
                if (closed) {
                    length += ((Vector3)segmentPoints[0] - (Vector3)segmentPoints[segmentPoints.Length - 1]).magnitude;
                }
                return length;
            }
        }

        public Vector4[] Points {
            get {
                if(segmentPoints==null) {
                    segmentPoints = new Vector4[0];
                }
                // Returns a copy, so edits to the returned array do not reach the segment; the
                // setter, by contrast, keeps the caller's array itself.
                return (Vector4[])segmentPoints.Clone();
            }

            set {
                segmentPoints = value;
            }
        }
    }

    public List<Segment> segments;

    private MeshFilter meshFilter;
	private bool _constantUpdate;

    /// <summary>
    /// Linear search, so with duplicate names the first match wins. Without permissive mode a null
    /// list gives null silently and a missing name logs an error; with it, a new segment is added
    /// that is disabled and has no points.
    /// </summary>
    public Segment this[string segmentName] {
        get {
            if(segments==null) {
                if (!permissive) {
                    return null;
                }
                segments = new List<Segment>();
            }
            for (int i = 0; i < segments.Count; i++) {
                if (segments[i].name==segmentName) {
                    return segments[i];
                }
            }
            if(permissive) {
                segments.Add(new Segment(segmentName));
                return segments[segments.Count - 1];
            }
            Debug.LogError(string.Format("Segment {0} not found", segmentName));
            return null;
        }
    }

    /// <summary>
    /// Grows vertex, uv, colour, tangent and triangle arrays as segments are appended, so several
    /// strips end up in one mesh.
    /// </summary>
    public class SegmentMesh {
        public Vector3[] vertices;
        public int[] triangles;
        public Vector2[] uv;
        public Color[] colours;
        public Vector4[] tangents;

        public SegmentMesh() {

        }

        public void WriteToMesh(Mesh mesh) {
            // Clearing first and assigning triangles last means the indices are checked against
            // the new vertex array rather than the old one; normals are then derived from the
            // triangles.
            mesh.Clear();
            mesh.vertices = this.vertices;
            mesh.colors = this.colours;
            mesh.tangents = this.tangents;
            mesh.uv = this.uv;
            mesh.triangles = this.triangles;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }

        public void AddMesh(Vector3[] newVertices, int[] newTriangles, Vector2[] newUv, Color[] newColours, Vector4[] newTangents) {
            // Input whose uv count differs from its vertex count, or whose index count is not a
            // multiple of three, is dropped without notice.
            if (newVertices.Length != newUv.Length || newTriangles.Length % 3 != 0) {
                return;
            }
            int sourceVertexIndex = 0;
            if (vertices == null) {
                // The first call keeps the passed arrays themselves instead of copying them.
                vertices = newVertices;
            } else {
                sourceVertexIndex = vertices.Length;
                Array.Resize(ref vertices, sourceVertexIndex + newVertices.Length);
                newVertices.CopyTo(vertices, sourceVertexIndex);
            }

            if (uv == null) {
                uv = newUv;
            } else {
                int uvIndex = uv.Length;
                Array.Resize(ref uv, uvIndex + newUv.Length);
                newUv.CopyTo(uv, uvIndex);
            }

            if (colours == null) {
                colours = newColours;
            } else {
                int colourvIndex = colours.Length;
                Array.Resize(ref colours, colourvIndex + newColours.Length);
                newColours.CopyTo(colours, colourvIndex);
            }

            if (tangents == null) {
                tangents = newTangents;
            } else {
                int tangentIndex = tangents.Length;
                Array.Resize(ref tangents, tangentIndex + newTangents.Length);
                newTangents.CopyTo(tangents, tangentIndex);
            }

            if (triangles == null) {
                triangles = newTriangles;
            } else {
                int sourceIndex = triangles.Length;
                for (int i = 0; i < newTriangles.Length; i++) {
                    // Offsets indices in the caller's array in place by the vertices already held:
                    // if the first strip had 8 vertices, the second strip's index 0 becomes 8.
                    newTriangles[i] += sourceVertexIndex;
                }
                sourceIndex = triangles.Length;
                Array.Resize(ref triangles, sourceIndex + newTriangles.Length);
                newTriangles.CopyTo(triangles, sourceIndex);
            }
        }
    }

    [Label("Permissive Segments", "Missing segments will be automatically added")]
    public bool permissive = true;
    public float width = 1f;
    public Color colour = Color.white;

    /// <summary>
    /// Because of ExecuteInEditMode this also runs in the editor, so the mesh appears without
    /// entering play mode.
    /// </summary>
    void OnEnable() {
        meshFilter = GetComponent<MeshFilter>();
        UpdateMesh();
    }

    /// <summary>
    /// Called once for each camera that renders the object, so camera-facing strips are rebuilt to
    /// face whichever camera is current.
    /// </summary>
    void OnWillRenderObject() {
        if(_constantUpdate) {
            UpdateMesh();
        }
    }

    public void UpdateMesh() {
        SegmentMesh segmentMesh = new SegmentMesh();
        if (meshFilter == null) {
            meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null) {
                return;
            }
        }
        // Without segments the method returns before touching the mesh, so the previous geometry
        // stays.
        if (segments == null) {
            return;
        }

		// The flag is reset before the loop and set by any segment with constant normals, whether
		// or not that segment is enabled or drawn.
		_constantUpdate = false;
        foreach (Segment segment in segments) {
            if (segment.enabled && segment.segmentPoints.Length >= 2) {
                UpdateSegment(segment, segmentMesh);
            }
			if(segment.normalMethod==SegmentNormal.Constant) {
				_constantUpdate = true;
			}
        }

        if (meshFilter.sharedMesh != null) {
            // The name ties the mesh to this component's instance; a mesh with any other name,
            // such as one shared with a copied object, is replaced rather than overwritten.
            if (meshFilter.sharedMesh.name != this.name + this.GetInstanceID().ToString()) {
                meshFilter.sharedMesh = null;
            }
        }
        if (meshFilter.sharedMesh == null) {
            meshFilter.sharedMesh = new Mesh();
            meshFilter.sharedMesh.name = this.name + this.GetInstanceID().ToString();
            // DontSave keeps the generated mesh out of saved scenes, and MarkDynamic suits
            // frequent rewrites.
            meshFilter.sharedMesh.hideFlags = HideFlags.DontSave;
            meshFilter.sharedMesh.MarkDynamic();
        }
        segmentMesh.WriteToMesh(meshFilter.sharedMesh);
    }
    /// <summary>
    /// Builds one strip with a vertex pair per point, plus an extra pair when closed so the seam
    /// gets its own UVs: 4 points open give 8 vertices and 18 indices, closed give 10 vertices and
    /// 24 indices.
    /// </summary>
    private void UpdateSegment(Segment segment, SegmentMesh segmentMesh) {
        Vector4[] segmentPoints = segment.Points;

        int segmentPointCount = (segmentPoints.Length + (segment.closed ? 1 : 0)) * 2;

        Vector4[] tangents = new Vector4[segmentPointCount];

        Vector3[] vertices = new Vector3[segmentPointCount];
        Vector2[] uvs = new Vector2[segmentPointCount];
        Color[] colours = new Color[segmentPointCount];
        int[] triangles = new int[(segmentPoints.Length - (segment.closed ? 0 : 1)) * 6];

        Vector3 point = Vector3.zero, nextPoint, prevPoint = nextPoint = prevPoint = Vector3.zero;
        Vector3 forward = Vector3.up, backward = Vector3.up, direction = Vector3.right, normal = Vector3.zero;

        // useful values for computation
        float length, prevLength, nextLength;
        float segmentWidth = segment.baseWidth * width, crossSection = 1.0f;
        float xUv = 0, lastXUv = 0;
        float totalLength = segment.Length;

        Vector3 cameraPosition = Vector3.zero;
        if (segment.normalMethod == SegmentNormal.Constant) {
            if (Camera.current != null) {
                cameraPosition = Camera.current.transform.position;
            }
        }
        bool hasPrev, hasNext;
        for (int i = 0; i < segmentPoints.Length; i++) {
            hasPrev = (i > 0 || segment.closed);
            hasNext = (i < segmentPoints.Length - 1 || segment.closed);

            point = segmentPoints[i];

            if (hasPrev) {
                if (i > 0) {
                    prevPoint = segmentPoints[i - 1];
                } else {
                    prevPoint = segmentPoints[segmentPoints.Length - 1];
                }
                // forward and backward both point against the direction of travel, toward the
                // previous point, so their sum is the averaged tangent at corners.
                forward = (prevPoint - point);
                prevLength = forward.magnitude;
                forward /= prevLength;

            }
            if (hasNext) {
                if (i < segmentPoints.Length - 1) {
                    nextPoint = segmentPoints[i + 1];
                } else {
                    nextPoint = segmentPoints[0];
                }

                backward = (point - nextPoint);
                nextLength = backward.magnitude;
                backward /= nextLength;
            }

            if (hasPrev && hasNext) {
                direction = (forward + backward);
                if (segment.constantCrossSection) {
                    // Straight runs give 1; at a right angle the value is about 0.707, and
                    // dividing the width by it widens the corner pair by about 1.41.
                    crossSection = Mathf.Sqrt(Vector3.Dot((forward + backward) / 2.0f, forward));
                } else {
                    crossSection = 1.0f;
                }
            } else {
                if (hasPrev) {
                    direction = forward;
                } else if (hasNext) {
                    direction = backward;
                }
                crossSection = 1.0f;
            }

            direction.Normalize();
            // A zero reference normal is replaced by forward and written back into the segment, so
            // later builds use it too.
            if (segment.normal.magnitude == 0) {
                segment.normal = Vector3.forward;
            }

            if (segment.normalMethod==SegmentNormal.Constant) {
                // The reference normal points from the point toward the current camera, or toward
                // the origin when no camera is current, so the strip's sideways offset lies across
                // the view.
                Vector3 directionToCamera = (Vector3)segmentPoints[i] - cameraPosition;
                normal = -directionToCamera.normalized;
                normal = Vector3.Cross(direction, normal) * segmentWidth / crossSection * segmentPoints[i].w;
            } else {
                normal = segment.normal;
                // The cross product's length is the sine of the angle between direction and
                // reference normal, so the full width appears only where they are perpendicular.
                normal = Vector3.Cross(direction, normal) * segmentWidth / crossSection * segmentPoints[i].w;
            }
            // With bias b, the first vertex sits (b+1)/2 of the offset on one side and the second
            // (1-b)/2 on the other.
            vertices[i * 2 + 0] = point - (segment.bias * 0.5f + 0.5f)*normal;
            vertices[i * 2 + 1] = point + (1 - (segment.bias * 0.5f + 0.5f)) * normal;
            tangents[i * 2 + 0] =
                tangents[i * 2 + 1] = new Vector4(normal.x, normal.y, normal.z, 1);

            // U is the distance travelled along the path divided by segmentWidth and uLength; with
            // width 2 and uLength 1, a point 6 units along gets U 3. Per-point w does not affect
            // U.
            if(segment.uvMapping==SegmentUVMapping.LengthMapping) {
                if(i==0) {
                    prevLength = 0;
                } else {
                    float spanLength = (point - prevPoint).magnitude;
                    prevLength = spanLength;
                    lastXUv += spanLength;
                }
                xUv = lastXUv / segmentWidth / segment.uLength;

                uvs[i * 2 + 0] = new Vector2(xUv, segment.vRange.x);
                uvs[i * 2 + 1] = new Vector2(xUv, segment.vRange.y);
            }
            colours[i * 2 + 0] = colours[i * 2 + 1] = colour;

            // Each span joins pair i to pair i+1 with two triangles over vertices 2i to 2i+3; the
            // last point of an open strip starts no span.
            if (i < segmentPoints.Length - 1) {
                triangles[i * 6 + 0] = i * 2 + 2;
                triangles[i * 6 + 1] = i * 2 + 1;
                triangles[i * 6 + 2] = i * 2 + 0;
                triangles[i * 6 + 3] = i * 2 + 2;
                triangles[i * 6 + 4] = i * 2 + 3;
                triangles[i * 6 + 5] = i * 2 + 1;
            }
        }
        if(segment.closed) {
            int o1 = vertices.Length-2, o2=triangles.Length-6;
            // The extra pair copies the first pair's positions, and the closing quad links the
            // last real pair to it.
            vertices[o1 + 0] = vertices[0];
            vertices[o1 + 1] = vertices[1];
            if (segment.uvMapping == SegmentUVMapping.LengthMapping) {
                // The copy gets U equal to the full length, so the texture runs on past the seam
                // instead of jumping back to U 0.
                xUv = totalLength / segmentWidth / segment.uLength;

                uvs[o1 + 0] = new Vector2(xUv, segment.vRange.x);
                uvs[o1 + 1] = new Vector2(xUv, segment.vRange.y);
            }
            colours[o1 + 0] = colours[0];
            colours[o1 + 1] = colours[1];
            triangles[o2 + 0] = o1 + 0;
            triangles[o2 + 1] = o1 - 1;
            triangles[o2 + 2] = o1 - 2;
            triangles[o2 + 3] = o1 + 0;
            triangles[o2 + 4] = o1 + 1;
            triangles[o2 + 5] = o1 - 1;
        }
        if (segment.uvMapping!= SegmentUVMapping.LengthMapping) {
            // Planar mappings take the bounding box of this segment's vertices in x and y only,
            // ignoring z.
            Vector2 min = new Vector2(vertices[0].x, vertices[0].y), max = new Vector2(vertices[0].x, vertices[0].y);
            for (int i = 0; i < vertices.Length; i++) {
                min.x = Mathf.Min(vertices[i].x, min.x);
                min.y = Mathf.Min(vertices[i].y, min.y);
                max.x = Mathf.Max(vertices[i].x, max.x);
                max.y = Mathf.Max(vertices[i].y, max.y);
            }
            Vector2 fullUVspan = new Vector2(max.x - min.x, max.y - min.y);
            switch (segment.uvMapping) {
                case SegmentUVMapping.RelativePlanarMapping:
                    for (int i = 0; i < vertices.Length; i++) {
                        // Maps the box onto 0 to uvScale, then adds the offset: x 5 with box min 1
                        // and span 8 gives 0.5 when uvScale.x is 1.
                        uvs[i] = new Vector2((vertices[i].x - min.x) / fullUVspan.x * segment.uvScale.x, (vertices[i].y - min.y) / fullUVspan.y * segment.uvScale.y) + segment.uvOffset;
                    }
                    break;
                case SegmentUVMapping.AbsolutePlanarMapping:
                    for (int i = 0; i < vertices.Length; i++) {
                        // Distance from the box minimum is divided by uvScale, so uvScale acts as
                        // world units per texture repeat.
                        uvs[i] = new Vector2((vertices[i].x - min.x) / segment.uvScale.x, (vertices[i].y - min.y) / segment.uvScale.y) + segment.uvOffset;
                    }
                    break;
            }
        }
        segmentMesh.AddMesh(vertices, triangles, uvs, colours, tangents);
    }

    void OnDrawGizmosSelected() {
        if (segments == null) {
            return;
        }
        // Lines are drawn in this object's local space. Every segment is drawn, enabled or not,
        // and a closed segment's closing edge is not drawn.
        Gizmos.matrix = transform.localToWorldMatrix;
        foreach (Segment segment in segments) {
            Vector4[] points = segment.Points;
            for (int i = 0; i < points.Length - 1; i++) {
                Gizmos.DrawLine(points[i], points[i + 1]);
            }
        }
    }
}
