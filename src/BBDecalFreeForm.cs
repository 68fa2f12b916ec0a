/*
 * Projects a decal through a prism whose cross-section is a polygon of local XY points and whose
 * depth runs from local Z 0 to 1. Assigning Points derives one edge plane per polygon side and
 * stores them in the parallel normals and centers arrays, then rebuilds. CalculateLocalDecal
 * gathers receiver triangles, clips them against the front, back and edge planes, and hands the
 * result to BuildMeshFromTriangles, which fills vertex, colour and UV arrays and writes them into
 * the decal mesh. The gizmo methods draw the same prism outline.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// A child of BBDecalBase, This mesh represents a decal made by your own points.
/// This decal defaults to projecting on it's local Z axis.
/// </summary>
[AddComponentMenu("bbDecals/Decals/Free Form")]
public class BBDecalFreeForm : BBDecalBase
{
	#region public variables
	[SerializeField] Vector3[] points;
	#endregion

	#region private variables
	/// <summary>
	/// One entry per edge, where edge i runs from point i to point i+1 and wraps to point 0; only
	/// the Points setter fills these.
	/// </summary>
	[SerializeField] Vector3[] normals;
	[SerializeField] Vector3[] centers;
	#endregion
	
	#region public properties
	/// <summary>
	/// Gets or sets the <see cref="points"/>.
	/// </summary>
	public Vector3[] Points
	{
		get
		{
			// Returns a copy, so changing the returned array does not change the stored points or
			// their clip planes.
			return (Vector3[])points.Clone();
		}
		set
		{
			points = value;
			
			normals = new Vector3[points.Length];
			centers = new Vector3[points.Length];
			
			int vI1;
			int vI2;
			
			int V = points.Length;
			
			Vector3 forward = Vector3.forward;
		
			for (int i = 0; i < V; i++)
			{
				vI1 = (i + 1) % V;
				vI2 = (i - 1 + V) % V;
			
				// For counter-clockwise input such as Reset's square, each corner gives a negative
				// z; at i = 0, (2,0) crossed with (0,-2) gives -4. A positive z marks a corner
				// that turns the other way, and that point is replaced by what DistancePointLine
				// returns for it and its two neighbours.
				if (Vector3.Cross(points[vI1] - points[i], points[i] - points[vI2]).z > 0f)
				{
					points[i] = BBDecalFunctions.DistancePointLine(points[i], points[vI1], points[vI2]);
				}
			}
	
			
			for (int i = 0; i < V; i++)
			{
				vI1 = (i + 1) % V;
				
				// For counter-clockwise points the normal points out of the polygon: Reset's
				// bottom edge (-1,-1)→(1,-1) gives direction (1,0,0), normal (0,-1,0) and center
				// (0,-1,0). This matches the outward normals that the other decal shapes pass to
				// ClipDecalTriangles.
				normals[i] = Vector3.Cross((points[vI1] - points[i]).normalized, forward);
				centers[i] = (points[i] + points[vI1]) * 0.5f;
			}
			
			CalculateDecal();
		}
	}
	#endregion
	
	#region public overrides
	/// <summary>
	/// Sets this decals default points.
	/// </summary>
	void Reset ()
	{
		points = new Vector3[4];
		
		points[0] = new Vector3(-1f, -1f, 0f);
		points[1] = new Vector3(1f, -1f, 0f);
		points[2] = new Vector3(1f, 1f, 0f);
		points[3] = new Vector3(-1f, 1f, 0f);
	}
	
	/// <summary>
	/// This method updates the geometry of this decal locally.
	/// </summary>
	public override void CalculateLocalDecal()
	{
		// Starting with an empty array rather than null lets the Length checks below run even when
		// there are no receivers.
		BBDecalTriangle[] tris = new BBDecalTriangle[0];

		// The filter compares each face normal's alignment with +Z against the cosine of maxAngle;
		// for example, maxAngle 60 gives a threshold of 0.5.
		float cosAngle = Mathf.Cos(maxAngle * Mathf.Deg2Rad);
		BBFaceFilter fc = (normal, center) => Vector3.Dot(Vector3.forward, normal) < cosAngle;
		
		BBDecalTriangle[] nTris = null;
		int i;
		
		foreach (BBDecalReceiver mesh in targetMeshes)
		{
			if (tris != null)
			{
				nTris = DecalTrianglesFromMesh(mesh.transform, mesh.sharedMesh, mesh.sharedMesh.triangles, fc);
				i = tris.Length;
	
				System.Array.Resize<BBDecalTriangle>(ref tris, i + nTris.Length);
	
				nTris.CopyTo(tris, i);
			}
			else
			{
				tris = DecalTrianglesFromMesh(mesh.transform, mesh.sharedMesh, mesh.sharedMesh.triangles, fc);
			}
		}
		
		if (tris.Length > 0) // forward plane
		{
			// These two planes fix the prism depth at one local unit, from z = 0 to z = 1. Each
			// clip is skipped once no triangles are left.
			tris = BBDecalFunctions.ClipDecalTriangles(new Plane(Vector3.forward, Vector3.forward), tris);
		}
		if (tris.Length > 0) // back plane
		{
			tris = BBDecalFunctions.ClipDecalTriangles(new Plane(Vector3.back, Vector3.zero), tris);
		}
		
	
		for (int j = 0; j < points.Length; j++) // loop points
		{
			if (tris.Length > 0) 
			{
				tris = BBDecalFunctions.ClipDecalTriangles(new Plane(normals[j], centers[j]), tris);
			}
		}
		
		VerifyComponents (true);
	
		tris = ProcessLightmappedDecal (tris);
		
		BuildMeshFromTriangles(decalMesh, tris);
		
		meshFilter.sharedMesh = decalMesh;
	}
	
	/// <summary>
	/// This method updates the rendered shape of this decal from the local culled geometry.
	/// </summary>
	public override void BuildMeshFromTriangles(Mesh targetMesh, BBDecalTriangle[] tris)
	{
		Vector3[] verts = new Vector3[tris.Length * 3];
		Vector3[] normals = new Vector3[tris.Length * 3];
		Vector2[] uv1s = new Vector2[tris.Length * 3];
		Vector2[] uv2s = new Vector2[tris.Length * 3];
		Color[] colors = new Color[tris.Length * 3];
		int[] indices = new int[tris.Length * 3];
		
		int index = 0;
		
		float maxAngleFraction = maxAngle * Mathf.Deg2Rad / Mathf.PI;
		
		for (int i = 0; i < tris.Length; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				index = (i * 3) + j;
				indices[index] = index;
				
				verts[index] = tris[i].verts[j].position;
				normals[index] = tris[i].verts[j].normal.normalized;
				
				if (colourOperation == BBDecalColourOperation.ReceiverColour)
				{
					colors[index] = tris[i].verts[j].colour;
				}
				else if (colourOperation == BBDecalColourOperation.UserColour)
				{
					colors[index] = colour;
				}
				else if (colourOperation == BBDecalColourOperation.UserColourXReceiverColour)
				{
					colors[index] = tris[i].verts[j].colour * colour;
				}
				
				if (fadeAtMaxAngle > 0f)
				{
					// The angle from -Z, taken as a fraction of pi, is divided by maxAngle's
					// fraction, so alpha reaches 0 at maxAngle. For maxAngle 90, a normal 45° off
					// gives 0.25 / 0.5 = 0.5, and with fadeAtMaxAngle 1 the alpha is 0.5.
					colors[index].a = 1f - Mathf.Pow(Mathf.Acos(Vector3.Dot(normals[index], -Vector3.forward)) / Mathf.PI / maxAngleFraction, fadeAtMaxAngle);
				}
			}
		}
		
		Vector2 u;
		Vector2 v;
		
		if (uv1Operation == BBDecalUVOperation.Generated)
		{
			for (int i = 0; i < tris.Length; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					// Only u from InverseBilerp is used, and the corners are passed in the order
					// 0, 1, 3, 2. With fewer than four points, or a non-positive result, the
					// fallback shifts local XY by 0.5, so (0.25,-0.5) maps to (0.75,0).
					if (points.Length >= 4 && BBDecalFunctions.InverseBilerp(points[0], points[1], points[3], points[2], verts[(i * 3) + j], out u, out v) > 0)
					{
						uv1s[(i * 3) + j] = uv1Transform.TransformUV(u);
					}
					else
					{
						uv1s[(i * 3) + j] = uv1Transform.TransformUV(new Vector2(verts[(i * 3) + j].x + 0.5f, verts[(i * 3) + j].y + 0.5f));
					}
					
					if (DecalData)
					{
						uv1s[(i * 3) + j] = DecalData.TransformPoint(uv1s[(i * 3) + j]);
					}
				}
			}
		}
		else if (uv1Operation == BBDecalUVOperation.UseReceiverUV1)
		{
			for (int i = 0; i < tris.Length; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					uv1s[(i * 3) + j] = tris[i].verts[j].uv;
				}
			}
		}
		else if (uv1Operation == BBDecalUVOperation.UseReceiverUV2)
		{
			for (int i = 0; i < tris.Length; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					uv1s[(i * 3) + j] = tris[i].verts[j].uv2;
				}
			}
		}
		
		
		if (uv2Operation == BBDecalUVOperation.Generated)
		{
			for (int i = 0; i < tris.Length; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					
					if (points.Length >= 4 && BBDecalFunctions.InverseBilerp(points[0], points[1], points[3], points[2], verts[(i * 3) + j], out u, out v) > 0)
					{
						uv2s[(i * 3) + j] = uv2Transform.TransformUV(u);
					}
					else
					{
						uv2s[(i * 3) + j] = uv2Transform.TransformUV(new Vector2(verts[(i * 3) + j].x + 0.5f, verts[(i * 3) + j].y + 0.5f));
					}
					
					
					if (DecalData != null)
					{
						uv2s[(i * 3) + j] = DecalData.TransformPoint(uv2s[(i * 3) + j]);
					}
				}
			}
		}
		else if (uv2Operation == BBDecalUVOperation.UseReceiverUV1)
		{
			for (int i = 0; i < tris.Length; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					uv2s[(i * 3) + j] = tris[i].verts[j].uv;
				}
			}
		}
		else if (uv2Operation == BBDecalUVOperation.UseReceiverUV2)
		{
			for (int i = 0; i < tris.Length; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					uv2s[(i * 3) + j] = tris[i].verts[j].uv2;
				}
			}
		}
		
		
		WeldAndOffset(ref verts, ref normals);
		
		targetMesh.Clear();
		targetMesh.vertices = verts;
		targetMesh.normals = normals;
		targetMesh.uv = uv1s;
		targetMesh.uv2 = uv2s;
		targetMesh.colors = colors;
		targetMesh.triangles = indices;
	}

	/// <summary>
	/// Gizmos.matrix puts the points in local space, so each edge is drawn at z = 0 and z = 1 with
	/// a connecting line, the same depth as the front and back clip planes.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		
		Gizmos.color = Color.white;
		
		int x;
		
		int ps = points.Length;
		
		for (int i = 0; i < ps; i++)
		{
			x = (i + 1) % ps;
			Gizmos.color = Color.white;
			Gizmos.DrawLine(points[i] + Vector3.forward, points[x] + Vector3.forward);
			Gizmos.DrawLine(points[i], points[x]);
			Gizmos.DrawLine(points[i], points[i] + Vector3.forward);
		}
	}
	
	void OnDrawGizmos ()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		
		int x;
		
		int ps = points.Length;
		
		// Unselected decals draw this outline in half-transparent black, and selected ones in
		// white.
		Gizmos.color = new Color (0f, 0f, 0f, 0.5f);
		for (int i = 0; i < ps; i++)
		{
			x = (i + 1) % ps;
			Gizmos.DrawLine(points[i] + Vector3.forward, points[x] + Vector3.forward);
			Gizmos.DrawLine(points[i], points[x]);
			Gizmos.DrawLine(points[i], points[i] + Vector3.forward);
		}
	}
	#endregion
}
