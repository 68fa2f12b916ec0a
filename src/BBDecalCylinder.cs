using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A child of BBDecalBase, This mesh represents a decal in the shape of a cylinder.
/// This decal defaults to projecting on it's in local Z axis.
/// </summary>
[AddComponentMenu("bbDecals/Decals/Cylinder")]
public class BBDecalCylinder : BBDecalBase
{
	#region public variables;
	[SerializeField]
	[InspectorNote("Cylinder", "")]
	float _radius = 1f;
	
	[SerializeField] float _length = 1f;
	#endregion

	#region public properties
	/// <summary>
	/// Gets or sets the <see cref="BBDecalCylinder"/> radius.
	/// </summary>
	public float radius
	{
		get { return _radius; }

		set
		{
			float old = _radius;
			_radius = value;
			
			if (_radius != old)
			{
				CalculateDecal();
			}
		}
	}
	
	/// <summary>
	/// Gets or sets the <see cref="BBDecalCylinder"/> length.
	/// </summary>
	public float length
	{
		get { return _length; }

		set
		{
			float old = _length;
			_length = value;
			
			if (_length != old)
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
			
			// The offset has its X negated and both axes halved before use. With CenterOffset (1,
			// 0) the box moves left by one radius.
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
		// X and Y are scaled by twice the radius and Z by the length, so the bounds box is two
		// radii wide and tall and one length deep, matching the clip planes.
		return new Vector3(value.x * radius * 2f, value.y * radius * 2f, value.z * length);
	}
	
	/// <summary>
	/// This method updates the geometry of this decal locally.
	/// </summary>
	public override void CalculateLocalDecal()
	{
		BBDecalTriangle[] tris = null;
		BBDecalTriangle[] nTris;
		
		int i;
		
		// Receivers that have been destroyed are dropped before gathering. The checks inside the
		// loop also skip receivers with no mesh or no renderer.
		targetMeshes.RemoveAll(x => x == null);
		
		foreach (BBDecalReceiver mesh in targetMeshes)
		{
			if (mesh == null) { continue; }
			if (mesh.sharedMesh == null) { continue; }
			if (mesh.meshRenderer == null) { continue; }
		
			if (tris != null)
			{
				// No face filter is passed here, so every receiver triangle is kept until
				// clipping, whatever its angle.
				nTris = DecalTrianglesFromMesh(mesh.transform, mesh.sharedMesh, mesh.sharedMesh.triangles, null);
				i = tris.Length;
		
				// The array grows by the new count, and the new triangles are copied in after the
				// ones already gathered.
				System.Array.Resize(ref tris, i + nTris.Length);
		
				nTris.CopyTo(tris, i);
			}
			else
			{
				tris = DecalTrianglesFromMesh(mesh.transform, mesh.sharedMesh, mesh.sharedMesh.triangles, null);
			}
		}
		
		if (tris != null)
		{
			Vector2 bC = CenterOffset;
			
			bC.x = bC.x * 0.5f + 0.5f;
			bC.y = bC.y * 0.5f + 0.5f;
			
			// The round shape is clipped as a square prism, from -radius to +radius on X and Y and
			// from 0 to length on Z.
			Plane[] planes =
			{
				// top
				new Plane(Vector3.forward, Vector3.forward * length), 
			
				// bottom
				new Plane(Vector3.back, Vector3.zero), 
				
				// sides
				new Plane(Vector3.right, Vector3.right * radius), 
				new Plane(Vector3.left, Vector3.left * radius), 
				
				
				new Plane(Vector3.down, Vector3.down * radius), 
				new Plane(Vector3.up, Vector3.up * radius)
				
			};

			
			for (int p = 0; p < planes.Length; p++)
			{
				// Clipping stops as soon as nothing is left, which saves running the rest of the
				// planes.
				if (tris.Length <= 0) { break; }
			
				tris = BBDecalFunctions.ClipDecalTriangles(planes[p], tris);
			}
		}
		
		VerifyComponents (true);

		// When no receiver gave any geometry, the filter is cleared so that no out-of-date decal
		// mesh is still drawn.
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
		
		// This is maxAngle as a fraction of half a turn. For example, 90 degrees gives 0.5.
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
					// The alpha fades from 1 for faces turned straight at the projector to 0 at
					// maxAngle. Above maxAngle, Pow of a ratio greater than 1 makes the alpha
					// negative.
					colors[index].a = 1f - Mathf.Pow(Mathf.Acos(Vector3.Dot(normals[index], -Vector3.forward)) / Mathf.PI / maxAngleFraction, fadeAtMaxAngle);
				}
			}
		}
		
		if (uv1Operation == BBDecalUVOperation.Generated)
		{
			Vector3 pos;
			Vector3 norm;
			
			Plane tp;
			tp = new Plane();
			
			for (int i = 0; i < tris.Length; i++)
			{
				// The triangle's centroid, flattened onto XY, gives its direction around the
				// cylinder axis.
				norm = (verts[i * 3] + verts[(i*3) + 1] + verts[(i*3) + 2]) / 3f;
				norm.z = 0f;
				norm.Normalize();
				
				// The angle from up, between 0 and 180 degrees, is divided by 360, so one half of
				// the circle maps to 0 to 0.5. The mirror below moves the other half to 0.5 to 1.
				float x = Vector3.Angle(Vector3.up, norm) / 360f;
				
				if (norm.x < 0f)
				{
					x = 1f - x;
				}
				
				// This mirrors U about 0.5, so the texture is not shown flipped when viewed from
				// outside the cylinder.
				x = (x - 0.5f) * -1f + 0.5f;
				
				float y = 0.5f;
				
				for (int j = 0; j < 3; j++)
				{
					pos = verts[(i*3) + j];
					pos.z = 0f;
					pos.Normalize();
					
					// Each vertex's U is shifted by its angle away from the centroid direction.
					// This keeps U continuous within a triangle, even across the seam.
					y = Vector3.Angle(norm, pos) / 360f;
					
					tp.Set3Points(Vector3.zero, norm, Vector3.forward);
					if (tp.GetSide(pos))
					{
						y = -y;
					}
					
					uv1s[(i * 3) + j].x = x + y;
					// V runs from 1 at the base (z = 0) to 0 at length. InverseLerp clamps values
					// outside that range.
					uv1s[(i * 3) + j].y = 1f - Mathf.InverseLerp (0f, length, verts[(i * 3) + j].z);
					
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
		
		
		// Welding and offsetting must run after the UVs, because the UVs are built from the
		// positions before they are offset.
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
			
			// Dividing by minus the count gives the average normal pointing into the surface,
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
