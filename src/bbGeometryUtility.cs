using UnityEngine;

public class bbGeometryUtility
{
	/// <summary>
	/// Returns new points taken from argTransform's local space into world space. A null array
	/// gives null.
	/// </summary>
	public static Vector3[] TransformedPoint( Vector3[] argPoints, Transform argTransform )
	{
		return TransformedPoint( argPoints, argTransform, false );
	}

	/// <summary>
	/// As above; with argInverse the points go from world space into argTransform's local space.
	/// </summary>
	public static Vector3[] TransformedPoint( Vector3[] argPoints, Transform argTransform, bool argInverse )
	{
		if( argPoints == null )
		{
			return null;
		}

		Vector3[] result = new Vector3[ argPoints.Length ];
		for( int i = 0; i < argPoints.Length; i++ )
		{
			result[ i ] = argInverse ? argTransform.InverseTransformPoint( argPoints[ i ] ) : argTransform.TransformPoint( argPoints[ i ] );
		}
		return result;
	}

	/// <summary>
	/// Squared distance from argPoint to the nearest point of the segment argStart to argEnd.
	/// </summary>
	public static float SqrDistanceLineSegmentPoint( Vector3 argStart, Vector3 argEnd, Vector3 argPoint )
	{
		return ( bbMath.LinePointIntersectionClamped( argStart, argEnd, argPoint ) - argPoint ).sqrMagnitude;
	}

	/// <summary>
	/// Whether argPoint lies inside the closed polygon argPolygon, both taken in the XY plane (z
	/// is ignored). Uses the even-odd rule, so self-crossing outlines leave holes.
	/// </summary>
	public static bool PointInPolygon( Vector3[] argPolygon, Vector3 argPoint )
	{
		bool inside = false;
		if( argPolygon == null )
		{
			return inside;
		}

		for( int i = 0, j = argPolygon.Length - 1; i < argPolygon.Length; j = i++ )
		{
			Vector3 a = argPolygon[ i ];
			Vector3 b = argPolygon[ j ];
			// Counts the edges a ray from the point towards +x crosses.
			if( ( a.y > argPoint.y ) != ( b.y > argPoint.y ) &&
				argPoint.x < a.x + ( b.x - a.x ) * ( argPoint.y - a.y ) / ( b.y - a.y ) )
			{
				inside = !inside;
			}
		}
		return inside;
	}

	/// <summary>
	/// Barycentric weights of argPoint in the triangle argA, argB, argC: x for argA, y for argB
	/// and z for argC, summing to 1, all within 0..1 inside the triangle. A degenerate triangle
	/// gives (-1, -1, -1).
	/// </summary>
	public static Vector3 BarycentricFromPoint( Vector2 argPoint, Vector2 argA, Vector2 argB, Vector2 argC )
	{
		Vector2 ab = argB - argA;
		Vector2 ac = argC - argA;
		Vector2 ap = argPoint - argA;
		float denominator = ab.x * ac.y - ac.x * ab.y;
		if( Mathf.Abs( denominator ) < 1e-12f )
		{
			return new Vector3( -1.0f, -1.0f, -1.0f );
		}

		float v = ( ap.x * ac.y - ac.x * ap.y ) / denominator;
		float w = ( ab.x * ap.y - ap.x * ab.y ) / denominator;
		return new Vector3( 1.0f - v - w, v, w );
	}
}
