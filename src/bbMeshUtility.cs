using UnityEngine;

public class bbMeshUtility
{
	/// <summary>
	/// The texture coordinates of the surface point found on a mesh.
	/// </summary>
	public struct MeshHitPoint
	{
		public Vector2 uv;
		public Vector2 uv2;
	}

	/// <summary>
	/// Finds the surface point of argMesh, placed in the world by argLocalToWorld, nearest to the
	/// world point argPoint, and returns its UVs blended from that triangle's corners. Distances
	/// are measured in world space, so scaled meshes find the true nearest point. A UV set the
	/// mesh lacks stays zero, as does everything for a mesh without triangles.
	/// </summary>
	public static MeshHitPoint GetDistanceFromMesh( Mesh argMesh, Vector3 argPoint, Matrix4x4 argLocalToWorld )
	{
		MeshHitPoint result = new MeshHitPoint();
		Vector3[] vertices = argMesh.vertices;
		int[] triangles = argMesh.triangles;
		Vector2[] uv = argMesh.uv;
		Vector2[] uv2 = argMesh.uv2;

		for( int i = 0; i < vertices.Length; i++ )
		{
			vertices[ i ] = argLocalToWorld.MultiplyPoint( vertices[ i ] );
		}

		float nearest = float.PositiveInfinity;
		for( int t = 0; t + 2 < triangles.Length; t += 3 )
		{
			int a = triangles[ t ], b = triangles[ t + 1 ], c = triangles[ t + 2 ];
			Vector3 bary = ClosestBarycentric( vertices[ a ], vertices[ b ], vertices[ c ], argPoint );
			Vector3 point = vertices[ a ] * bary.x + vertices[ b ] * bary.y + vertices[ c ] * bary.z;
			float distance = ( point - argPoint ).sqrMagnitude;
			// A NaN from a degenerate triangle fails this test and is skipped.
			if( distance < nearest )
			{
				nearest = distance;
				if( uv.Length == vertices.Length )
				{
					result.uv = uv[ a ] * bary.x + uv[ b ] * bary.y + uv[ c ] * bary.z;
				}
				if( uv2.Length == vertices.Length )
				{
					result.uv2 = uv2[ a ] * bary.x + uv2[ b ] * bary.y + uv2[ c ] * bary.z;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Barycentric weights of the point of triangle a, b, c nearest to p, found by testing which
	/// corner, edge or face region p projects into.
	/// </summary>
	static Vector3 ClosestBarycentric( Vector3 a, Vector3 b, Vector3 c, Vector3 p )
	{
		Vector3 ab = b - a, ac = c - a;
		Vector3 ap = p - a;
		float d1 = Vector3.Dot( ab, ap ), d2 = Vector3.Dot( ac, ap );
		if( d1 <= 0.0f && d2 <= 0.0f )
		{
			return new Vector3( 1.0f, 0.0f, 0.0f );
		}

		Vector3 bp = p - b;
		float d3 = Vector3.Dot( ab, bp ), d4 = Vector3.Dot( ac, bp );
		if( d3 >= 0.0f && d4 <= d3 )
		{
			return new Vector3( 0.0f, 1.0f, 0.0f );
		}

		float vc = d1 * d4 - d3 * d2;
		if( vc <= 0.0f && d1 >= 0.0f && d3 <= 0.0f )
		{
			float v = d1 / ( d1 - d3 );
			return new Vector3( 1.0f - v, v, 0.0f );
		}

		Vector3 cp = p - c;
		float d5 = Vector3.Dot( ab, cp ), d6 = Vector3.Dot( ac, cp );
		if( d6 >= 0.0f && d5 <= d6 )
		{
			return new Vector3( 0.0f, 0.0f, 1.0f );
		}

		float vb = d5 * d2 - d1 * d6;
		if( vb <= 0.0f && d2 >= 0.0f && d6 <= 0.0f )
		{
			float w = d2 / ( d2 - d6 );
			return new Vector3( 1.0f - w, 0.0f, w );
		}

		float va = d3 * d6 - d5 * d4;
		if( va <= 0.0f && ( d4 - d3 ) >= 0.0f && ( d5 - d6 ) >= 0.0f )
		{
			float w = ( d4 - d3 ) / ( ( d4 - d3 ) + ( d5 - d6 ) );
			return new Vector3( 0.0f, 1.0f - w, w );
		}

		float denominator = 1.0f / ( va + vb + vc );
		float faceV = vb * denominator;
		float faceW = vc * denominator;
		return new Vector3( 1.0f - faceV - faceW, faceV, faceW );
	}
}
