/*
 * Builds a tube or ribbon mesh by sweeping a 2D profile along a path of knots, each with a
 * position, scale and colour. Knot positions, scales and colours are each smoothed through
 * bbPolyLineUtility.CatmullRomSpline at pathSteps, and the profile is smoothed at profileSteps. At
 * every sampled path point, the profile is placed in a frame built from the path direction.
 * UpdateMesh rebuilds everything on Start, on inspector edits and when Path or Profile is
 * assigned, including in edit mode. After vertices, UVs and colours are set, Unity recalculates
 * the normals and SolveTangents computes the tangents.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System;
using ZENRITOR;

namespace ZENRITOR
{
	[ExecuteInEditMode, RequireComponent(typeof(MeshRenderer)), RequireComponent(typeof(MeshFilter))]
	public class Stream : MonoBehaviour
	{
		[Serializable]
		public class Knot
		{
			public Vector3 position;
			public Vector2 scale = Vector3.one;
			public Color color = Color.white;
		}

		[SerializeField]
		private List<Knot> path;

		[SerializeField]
		private Vector2[] profile;

		public float colorPower = 2f;
		public float colorLift;
		/// <summary>
		/// Samples per profile segment and per path segment, passed to the spline helper.
		/// </summary>
		public int profileSteps = 2;
		public int pathSteps = 2;
		public Color color = Color.white;

		public bool closedProfile;
		public bool closedPath;

		public Vector2 uvScale;

		private Mesh mesh;

		public List<Knot> Path
		{
			get
			{
				return path;
			}

			set
			{
				path = value;
				UpdateMesh();
			}
		}

		/// <summary>
		/// Returns one frame per raw knot, not per smoothed sample. The direction is the forward
		/// difference at the first knot, the backward difference at the last and the average of
		/// both in between; OrthoNormalize then makes it unit length and bends right and up to be
		/// perpendicular to it. The normals list receives that direction and the tangents list the
		/// up vector. At least two knots are needed, null lists are created, and lists passed in
		/// are appended to.
		/// </summary>
		public void GetVectors (ref List<Vector3> normals, ref List<Vector3> binormals, ref List<Vector3> tangents)
		{
			Vector3 left;
			// up carries over between knots, so each frame is solved starting from the previous
			// knot's up vector.
			Vector3 up = Vector3.up;

			List<Vector3> pathPoints = path.ConvertAll(p => p.position);
			int length = pathPoints.Count;

			if (normals == null)
				normals = new List<Vector3>(length);

			if (binormals == null)
				binormals = new List<Vector3>(length);

			if (tangents == null)
				tangents = new List<Vector3>(length);

			for (int i = 0; i < length; i++)
			{
				if (i == 0)
				{
					left = pathPoints[i + 1] - pathPoints[i];
				}
				else if (i + 1 >= length)
				{
					left = pathPoints[i] - pathPoints[i - 1];
				}
				else
				{
					left = ((pathPoints[i + 1] - pathPoints[i]) + (pathPoints[i] - pathPoints[i - 1])) * 0.5f;
				}

				Vector3 right = Vector3.right;
				Vector3.OrthoNormalize(ref left, ref right, ref up);

				normals.Add(left);
				binormals.Add(right);
				tangents.Add(up);
			}
		}

		public Vector3[] PathPoints
		{
			get
			{
				return bbPolyLineUtility.CatmullRomSpline(path.ConvertAll(p => p.position).ToArray(), pathSteps, closedPath);
			}
		}

		public Vector3[] PathScale
		{
			get
			{
				return bbPolyLineUtility.CatmullRomSpline(path.ConvertAll(p => (Vector3) p.scale).ToArray(), pathSteps, closedPath);
			}
		}

		public Color[] PathColor
		{
			get
			{
				Vector4[] colors = bbPolyLineUtility.CatmullRomSpline(path.ConvertAll(p => new Vector4(p.color.r, p.color.g, p.color.b, p.color.a)).ToArray(), pathSteps, closedPath);
				Color[] result = new Color[colors.Length];
				for (int i = 0; i < colors.Length; ++i)
				{
					result[i] = new Color(colors[i].x, colors[i].y, colors[i].z, colors[i].w);
				}
				return result;
			}
		}

		public Vector2[] Profile
		{
			get
			{
				return profile;
			}

			set
			{
				profile = value;
				UpdateMesh();
			}
		}

		void Start()
		{
			UpdateMesh();
		}

		void OnValidate()
		{
			UpdateMesh();
		}

		public void UpdateMesh()
		{
			if (!enabled)
				return;

			MeshFilter meshFilter = GetComponent<MeshFilter>();

			if (mesh == null)
			{
				mesh = new Mesh();
				mesh.name = "Stream";
			}

			mesh.Clear();

			// With fewer than two knots the mesh stays cleared, since each tangent needs a
			// neighbour.
			if (path == null || path.Count < 2)
				return;

			Vector3[] pathPoints = PathPoints;
			Color[] colors = PathColor;
			Vector3[] scale = PathScale;

			int pathCount = pathPoints.Length;
			// Profile sample count; for example, 4 open profile points with profileSteps 2 give
			// 3*2+1 = 7, and a closed profile gives 4*2+1 = 9.
			int profilePoints = (profile.Length - (closedProfile ? 0 : 1)) * profileSteps + 1;
			int xTiles = profilePoints - 1;

			Vector3[] vertices = new Vector3[pathCount * profilePoints];
			Color[] verticeColors = new Color[pathCount * profilePoints];
			Vector2[] uv = new Vector2[pathCount * profilePoints];
			Vector4[] uv2 = new Vector4[pathCount * profilePoints];
			// Two triangles per quad between consecutive path samples and consecutive profile
			// samples.
			int[] triangles = new int[(pathCount - 1) * 6 * xTiles];

			Vector3 position;
			// normal persists across samples, so each frame is solved starting from the previous
			// sample's up vector.
			Vector3 normal = Vector3.up;

			// V runs from 0 to 1 along the path, while U steps by 1/profilePoints, so the last
			// column reaches (profilePoints-1)/profilePoints, for example 6/7, rather than 1.
			float yUV = 1f / (pathPoints.Length - 1);
			float xUV = 1f / profilePoints;

			for (int p = 0; p < pathCount; p++)
			{
				Vector3 tangent;
				Vector3 left;
				if (p == 0)
				{
					System.Diagnostics.Debug.Assert(p + 1 < pathPoints.Length);

					tangent = pathPoints[p + 1] - pathPoints[p];
				}
				else if (p + 1 >= pathCount)
				{
					System.Diagnostics.Debug.Assert(p - 1 >= 0);

					tangent = pathPoints[p] - pathPoints[p - 1];
				}
				else
				{
					tangent = ((pathPoints[p + 1] - pathPoints[p]) + (pathPoints[p] - pathPoints[p - 1])) * 0.5f;
				}

				left = Vector3.right;
				Vector3.OrthoNormalize(ref tangent, ref left, ref normal);

				position = new Vector3(pathPoints[p].x, pathPoints[p].y, pathPoints[p].z);

				// The smoothed 2D profile has z at zero, so only its x and y place it, along the
				// left and normal axes.
				Vector2[] pts = bbPolyLineUtility.CatmullRomSpline(profile, profileSteps, closedProfile);

				int vertBase = p * profilePoints;
				for (int i = 0; i < profilePoints; ++i)
				{
					// These checks only log; the writes below still follow.
					if (i >= pts.Length)
					{
						Debug.Log(string.Format("Knot override {0} >= {1}",i, pts.Length));
					}

					if (vertBase + i >= vertices.Length)
					{
						Debug.Log(string.Format("Vert override {0} >= {1}",vertBase + i, vertices.Length));
					}
					// Profile x and y are scaled by the knot scale and mapped onto left and
					// normal; for example, profile point (1,0) with scale (2,3) lands 2 units
					// along left from the path point.
					vertices[vertBase + i] = position + ProjectVector(Vector3.Scale(pts[i], scale[p]), left, normal, tangent);

					uv[vertBase + i] = new Vector2(i * xUV * uvScale.x, p * yUV * uvScale.y);
					uv2[vertBase + i] = new Vector4(0f, 0f, 0f, 1f);

					verticeColors[vertBase + i] = colors[p];
				}

				int triBase = p * 6 * xTiles;
				// The last path sample has no next ring, so it adds vertices but no triangles.
				if (p + 1 < pathCount)
				{
					for (int i = 0; i < xTiles; ++i)
					{
						// Each tile is two triangles that share the diagonal from (p, i) to (p+1,
						// i+1).
						triangles[triBase + i * 6] = p * profilePoints + i;
						triangles[triBase + i * 6 + 1] = (p + 1) * profilePoints + i;
						triangles[triBase + i * 6 + 2] = (p + 1) * profilePoints + i + 1;
						triangles[triBase + i * 6 + 3] = (p + 1) * profilePoints + i + 1;
						triangles[triBase + i * 6 + 4] = p * profilePoints + i + 1;
						triangles[triBase + i * 6 + 5] = p * profilePoints + i;
					}
				}
			}

			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.colors = verticeColors;
			mesh.triangles = triangles;
			// Normals must exist before SolveTangents, which reads mesh.normals and mesh.uv.
			mesh.RecalculateNormals();
			SolveTangents(mesh);
			mesh.RecalculateBounds();

			meshFilter.mesh = mesh;
		}

		/// <summary>
		/// Maps the point's components onto a basis: x along right, y along up and z along forward.
		/// </summary>
		public static Vector3 ProjectVector(Vector3 point, Vector3 right, Vector3 up, Vector3 forward)
		{
			return point.x * right + point.y * up + point.z * forward;
		}

		/// <summary>
		/// Derives per-vertex tangents from UV gradients. Each triangle's edges and UV deltas are
		/// solved for the directions in which U and V increase, and these are summed on its three
		/// vertices. Each tangent is then made perpendicular to the normal and normalised, with w
		/// set to -1 when the V direction opposes normal × tangent, which marks mirrored UVs.
		/// </summary>
		public static void SolveTangents(Mesh mesh)
		{
			int triangles = mesh.triangles.Length / 3;
			int vertices = mesh.vertices.Length;

			Vector3[] tan1 = new Vector3[vertices];
			Vector3[] tan2 = new Vector3[vertices];

			Vector4[] tangents = new Vector4[vertices];

			int[] t = mesh.triangles;
			Vector3[] v = mesh.vertices;
			Vector3[] n = mesh.normals;

			for (int i = 0; i < triangles * 3; i += 3)
			{
				int i1 = t[i + 0];
				int i2 = t[i + 1];
				int i3 = t[i + 2];

				float x1 = v[i2].x - v[i1].x;
				float x2 = v[i3].x - v[i1].x;

				float y1 = v[i2].y - v[i1].y;
				float y2 = v[i3].y - v[i1].y;

				float z1 = v[i2].z - v[i1].z;
				float z2 = v[i3].z - v[i1].z;

				float s1 = mesh.uv[i2].x - mesh.uv[i1].x;
				float s2 = mesh.uv[i3].x - mesh.uv[i1].x;

				float u1 = mesh.uv[i2].y - mesh.uv[i1].y;
				float u2 = mesh.uv[i3].y - mesh.uv[i1].y;

				// Inverse of the UV-area determinant; if a triangle's UVs are collinear, this
				// float division by zero gives infinity.
				float r = 1.0f / (s1 * u2 - s2 * u1);

				Vector3 uDir = new Vector3((u2 * x1 - u1 * x2) * r, (u2 * y1 - u1 * y2) * r, (u2 * z1 - u1 * z2) * r);
				Vector3 vDir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

				tan1[i1] += uDir;
				tan1[i2] += uDir;
				tan1[i3] += uDir;

				tan2[i1] += vDir;
				tan2[i2] += vDir;
				tan2[i3] += vDir;
			}

			for (int i = 0; i < vertices; ++i)
			{
				Vector3 normal = n[i];
				Vector3 summedTangent = tan1[i];
				Vector3 tangent = (summedTangent - normal * Vector3.Dot(normal, summedTangent)).normalized;
				tangents[i] = new Vector4(tangent.x, tangent.y, tangent.z);
				tangents[i].w = (Vector3.Dot(Vector3.Cross(normal, summedTangent), tan2[i]) < 0) ? -1.0f : 1.0f;
			}

			mesh.tangents = tangents;
		}
	}
}
