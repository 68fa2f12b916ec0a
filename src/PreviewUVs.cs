/*
 * Draws a mesh's UV layouts as gizmos in this object's local space, inside a square of side
 * _scale, optionally over the renderer's lightmap. Each of the four UV channels is read from the
 * shared mesh. It may then be remapped by the renderer's lightmap scale-offset and flipped
 * vertically. Channels selected by the DrawChannels flags are drawn as triangle edges, vertex
 * cubes or both, each in its own colour.
 */
using UnityEngine;

public class PreviewUVs : MonoBehaviour
{
	[SerializeField]
	private MeshFilter _meshFilter;
	[SerializeField]
	private bool _drawTriangles;
	[SerializeField]
	private bool _drawVertices;
	[SerializeField]
	private bool _showLightOffset;
	[SerializeField]
	private bool _flipY;
	[SerializeField]
	private DrawChannels _drawUVs;
	[SerializeField]
	private float _scale = 5;
	
	[SerializeField]
	[Range(0f, 1f)]
	private float _brightness = 1f;
	[SerializeField]
	private float _vertexScale = 0.05f;

	void OnEnable()
	{
	}
	
	/// <summary>
	/// Each bit value equals 1 &lt;&lt; channel index, which is how DrawChannel tests channels 0 to
	/// 3.
	/// </summary>
	[System.Flags]
	public enum DrawChannels
	{
		UV1 = 1,
		UV2 = 2,
		UV3 = 4,
		UV4 = 8	
	}

	void OnDrawGizmos()
	{
		if (!enabled || _meshFilter == null)
			return;

		MeshRenderer mr = _meshFilter.GetComponent<MeshRenderer>();

		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.black;
		// The outline spans from the local origin to (_scale, _scale), matching UV 0..1 after
		// scaling.
		Gizmos.DrawWireCube(new Vector3(_scale * 0.5f, _scale * 0.5f), new Vector3(_scale, _scale));

		// A negative lightmapIndex means the renderer has no lightmap, so no texture is drawn
		// behind the UVs.
		if (_showLightOffset && mr.lightmapIndex >= 0)
			Gizmos.DrawGUITexture(new Rect(0, 0, _scale, _scale), LightmapSettings.lightmaps[mr.lightmapIndex].lightmapFar);

		Mesh mesh = _meshFilter.sharedMesh;
		Vector2[][] uvs = new Vector2[4][];

		uvs[0] = mesh.uv;
		uvs[1] = mesh.uv2;
		uvs[2] = mesh.uv3;
		uvs[3] = mesh.uv4;

		Color[] channelColors = new Color[4];
		
		channelColors[0] = Color.red;
		channelColors[1] = Color.green;
		channelColors[2] = Color.blue;
		channelColors[3] = Color.white;

		int[] triangles = mesh.triangles;

		if (_showLightOffset)
		{
			// Applies uv * xy + zw; UV (0.5, 0.5) with scale-offset (0.5, 0.5, 0.25, 0) becomes
			// (0.5, 0.25).
			Vector4 scaleoffset = mr.lightmapScaleOffset;
			for (int channel=0;channel<4;channel++)
			{

				for (int i = 0; i < uvs[channel].Length; i++)
				{
					uvs[channel][i].x *= scaleoffset.x;
					uvs[channel][i].y *= scaleoffset.y;
					uvs[channel][i].x += scaleoffset.z;
					uvs[channel][i].y += scaleoffset.w;

				}
			}

		}

		for (int channel=0;channel<4;channel++)
		{
			for (int i = 0; i < uvs[channel].Length; i++)
			{
				// Maps y to 1 - y, so 0.2 becomes 0.8; this runs after the lightmap remap.
				if (_flipY)
					uvs[channel][i].y = -uvs[channel][i].y + 1;
			}			
		}


		if (_drawTriangles)
		{
			for (int channel = 0; channel < 4; channel++)
			{
				if (!DrawChannel(channel))
					continue;

				channelColors[channel].a = _brightness;
				Gizmos.color = channelColors[channel];

				// An empty channel is skipped because the triangle indices would run past its
				// empty array.
				if (uvs[channel].Length == 0)
					continue;

				// Triangles are index triples, and each edge is drawn once per triangle, so shared
				// edges are drawn twice.
				for (int i = 0; i < triangles.Length; i += 3)
				{

					Gizmos.DrawLine(uvs[channel][triangles[i]] * _scale, uvs[channel][triangles[i + 1]] * _scale);
					Gizmos.DrawLine(uvs[channel][triangles[i + 1]] * _scale, uvs[channel][triangles[i + 2]] * _scale);
					Gizmos.DrawLine(uvs[channel][triangles[i + 2]] * _scale, uvs[channel][triangles[i]] * _scale);
				}
			}
		}
		if (_drawVertices)
		{
			for (int channel = 0; channel < 4; channel++)
			{
				if (!DrawChannel(channel))
					continue;
				channelColors[channel].a = _brightness;
				Gizmos.color = channelColors[channel];

				for (int i = 0; i < uvs[channel].Length; i++)
				{
					// The Vector2 is widened with z = 0, so cubes lie on the local XY plane like
					// the edges.
					Gizmos.DrawCube(uvs[channel][i] * _scale, Vector3.one * _vertexScale);
				}
			}
		}
	}

	private bool DrawChannel(int channel)
	{
		// Shift binds tighter than &, so this tests bit channel; UV2 | UV4 = 10 selects channels 1
		// and 3.
		return (1 << channel & (int)_drawUVs)!=0;
	}
}
