using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A child of BBDecalBase, This mesh represents a decal in the shape of a cube.
/// This decal defaults to projecting on it's local Z axis.
/// </summary>
[AddComponentMenu("bbDecals/Decals/Orthogonal")]
public class BBDecalOrthogonal : BBDecalBase
{
	#region public variables
	[SerializeField] Vector3 _size = Vector3.one;
	#endregion

	#region public properties
	/// <summary>
	/// Gets or sets the <see cref="BBDecalOrthogonal"/> size.
	/// </summary>
	public Vector3 size
	{
		get { return _size; }

		set
		{
			Vector3 old = _size;
			_size = value;
			
			if (_size != old)
			{
				CalculateDecal();
			}
		}
	}

	private void DoNothing ()
	{
	}
	#endregion
	
	#region public overrides
	/// <summary>
	/// AABB Containing this decal.
	/// </summary>
	public override Bounds bounds
	{
		get
		{
			Bounds b = new Bounds(transform.position, Vector3.zero);
			
			Vector3 o = CenterOffset;
			
			o.x *= -0.5f;
			o.y *= 0.5f;
			o.z = 0f;
			
			b.Encapsulate(transform.TransformPoint(Scale(o + new Vector3(0.5f, 0.5f, 0f))));
			b.Encapsulate(transform.TransformPoint(Scale(o + new Vector3(-0.5f, 0.5f, 0f))));
			b.Encapsulate(transform.TransformPoint(Scale(o + new Vector3(-0.5f, -0.5f, 0f))));
			b.Encapsulate(transform.TransformPoint(Scale(o + new Vector3(0.5f, -0.5f, 0f))));
			
			b.Encapsulate(transform.TransformPoint(Scale(o + new Vector3(0.5f, 0.5f, 1f))));
			b.Encapsulate(transform.TransformPoint(Scale(o + new Vector3(-0.5f, 0.5f, 1f))));
			b.Encapsulate(transform.TransformPoint(Scale(o + new Vector3(-0.5f, -0.5f, 1f))));
			b.Encapsulate(transform.TransformPoint(Scale(o + new Vector3(0.5f, -0.5f, 1f))));
			
			
			return b;
		}
	}

	Vector3 Scale(Vector3 value)
	{
		return Vector3.Scale(size, value);
	}
	
	/// <summary>
	/// This method updates the geometry of this decal locally.
	/// </summary>
	public override void CalculateLocalDecal()
	{
		BBDecalTriangle[] tris = null;

		float cosAngle = Mathf.Cos(maxAngle * Mathf.Deg2Rad);
		BBFaceFilter fc = (normal, center) => Vector3.Dot(Vector3.forward, normal) < cosAngle;
		
		
		
		BBDecalTriangle[] nTris = null;
		
		targetMeshes.RemoveAll(x => x == null);
		
		int i;
		foreach (BBDecalReceiver mesh in targetMeshes)
		{
			if (mesh == null) { continue; }
			if (mesh.sharedMesh == null) { continue; }
			if (mesh.meshRenderer == null) { continue; }
			
			if (tris != null)
			{
				nTris = DecalTrianglesFromMesh(mesh.transform, mesh.sharedMesh, mesh.sharedMesh.triangles, fc);
				i = tris.Length;
	
				System.Array.Resize(ref tris, i + nTris.Length);
	
				nTris.CopyTo(tris, i);
			}
			else
			{
				tris = DecalTrianglesFromMesh(mesh.transform, mesh.sharedMesh, mesh.sharedMesh.triangles, fc);
			}
		}
		
		
		
		
		BBDecalTriangle[] preCullTris = tris;
		// With no usable receivers this clears the mesh and returns early.
		if (preCullTris == null) { VerifyComponents (true); meshFilter.sharedMesh = null; return; }
		
		tris = new BBDecalTriangle[preCullTris.Length];
		
		int preCullTriangleCount = 0;
		
		// The AABB spans X and Y by the size around the offset clip region, and Z from 0 to size.z. Triangles whose
		// box misses it are dropped before the more costly clipping step.
		Bounds decalbounds = new Bounds (Scale (new Vector3 (-CenterOffset.x * 0.5f, CenterOffset.y * 0.5f, 0.5f)), Scale(Vector3.one));
		
		Bounds triangleBounds;
		triangleBounds = new Bounds ();
		
		Vector3 zeroSized = Vector3.zero;
		
		foreach (BBDecalTriangle T in preCullTris)
		{
			triangleBounds.size = zeroSized;
			triangleBounds.center = T.verts[0].position;
			triangleBounds.Encapsulate (T.verts [1].position);
			triangleBounds.Encapsulate (T.verts [2].position);
			
			if (decalbounds.Intersects (triangleBounds))
			{
				tris [preCullTriangleCount++] = T;
			}
		}
		
		// This shrinks the array to just the triangles that passed the bounds test. It may leave
		// the array empty, but never null.
		System.Array.Resize<BBDecalTriangle> (ref tris, preCullTriangleCount);
		
		if (tris != null)
		{
			Vector2 bC = CenterOffset;
			
			// The offset is mapped from the range -1..1 to 0..1. For example, CenterOffset.x = 0
			// gives bC.x = 0.5, so each side lies half the size from the centre.
			bC.x = bC.x * 0.5f + 0.5f;
			bC.y = bC.y * 0.5f + 0.5f;
			
			// bI is the share of the size on the opposite side. With bC.x = 0.25, the right plane
			// is at 0.75 × size.x and the left plane at 0.25 × size.x.
			Vector2 bI = new Vector2(1f - bC.x, 1f - bC.y);
			
			Plane[] planes =
			{
				// top
				new Plane(Vector3.forward, Vector3.forward * size.z), 
			
				// bottom
				new Plane(Vector3.back, Vector3.zero), 
				
				// sides
				new Plane(Vector3.right, Vector3.right * bI.x * size.x), 
				new Plane(Vector3.left, Vector3.left * bC.x * size.x), 
				
				new Plane(Vector3.down, Vector3.down * bI.y * size.y), 
				new Plane(Vector3.up, Vector3.up * bC.y * size.y)
				
			};

			for (int p = 0; p < planes.Length; p++)
			{
				if (tris.Length <= 0) { break; }
			
				tris = BBDecalFunctions.ClipDecalTriangles(planes[p], tris);
			}
		}
		
		VerifyComponents (true);

		if (tris == null)
		{
			meshFilter.sharedMesh = null;
			return;
		}
		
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
		Vector4[] tangents = new Vector4[tris.Length * 3];
		Color[] colors = new Color[tris.Length * 3];
		int[] indices = new int[tris.Length * 3];
		
		int index;
		
		float maxAngleFraction = maxAngle * Mathf.Deg2Rad / Mathf.PI;
		
		for (int i = 0; i < tris.Length; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				index = (i * 3) + j;
				indices[index] = index;
				
				verts[index] = tris[i].verts[j].position;
				normals[index] = tris[i].verts[j].normal;
				tangents[index] = tris[i].verts[j].tangent;
				
				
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
					colors[index].a = 1f - Mathf.Pow(Mathf.Acos(Vector3.Dot(normals[index], -Vector3.forward)) / Mathf.PI / maxAngleFraction, fadeAtMaxAngle);
				}
			}
		}
		
		if (uv1Operation == BBDecalUVOperation.Generated)
		{
			for (int i = 0; i < tris.Length; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					// Positions are divided by size, so the box's XY extent maps to UV 0 to 1,
					// with the local origin at 0.5.
					uv1s[(i * 3) + j] = uv1Transform.TransformUV(new Vector2(verts[(i * 3) + j].x / size.x + 0.5f, verts[(i * 3) + j].y / size.y + 0.5f));
					
					if (DecalData != null)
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
					uv2s[(i * 3) + j] = uv2Transform.TransformUV(new Vector2(verts[(i * 3) + j].x / size.x + 0.5f, verts[(i * 3) + j].y / size.y + 0.5f));
					
					if (DecalData)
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
		
		
		WeldAndOffset (ref verts, ref normals);
		
		targetMesh.Clear();
		targetMesh.vertices = verts;
		targetMesh.normals = normals;
		targetMesh.tangents = tangents;
		targetMesh.uv = uv1s;
		targetMesh.uv2 = uv2s;
		targetMesh.colors = colors;
		targetMesh.triangles = indices;
	}

	/// <summary>
	/// Applys rotation to the decal so that it lines up with the bulk of the affected receivers
	/// </summary>
	public void AlignAndRecalculate()
	{
		if (decalMesh == null)
		{
			CalculateLocalDecal();
		}
		
		// Aligning is repeated 20 times, since each rotation changes which triangles are captured
		// and so changes the average normal.
		for (int d = 0; d < 20; d++)
		{
			if (decalMesh == null) { return; }
		
			Vector3[] normals = decalMesh.normals;
			
			Vector3 averageNormal = Vector3.zero;
			
			for (int n = 0; n < normals.Length; n++)
			{
				averageNormal += transform.TransformDirection(normals[n]);
			}
			
			// Dividing by minus the count turns the average so that it points into the surface,
			// which is the direction the decal projects along. When the mesh has no normals, there
			// is nothing to align to.
			if (normals.Length == 0) { return; }
			averageNormal /= -normals.Length;
			
			transform.rotation = Quaternion.LookRotation(averageNormal, transform.up);
			
			CalculateLocalDecal();
		}
	}
	#endregion
}
