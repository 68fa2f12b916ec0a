using UnityEngine;

public class bbMath
{
	/// <summary>
	/// The Lerp overloads do not clamp t, so values outside 0..1 extrapolate past either end.
	/// </summary>
	public static float Lerp( float argFrom, float argTo, float argT )
	{
		return argFrom + ( argTo - argFrom ) * argT;
	}

	public static Vector2 Lerp( Vector2 argFrom, Vector2 argTo, float argT )
	{
		return new Vector2( Lerp( argFrom.x, argTo.x, argT ), Lerp( argFrom.y, argTo.y, argT ) );
	}

	public static Vector3 Lerp( Vector3 argFrom, Vector3 argTo, float argT )
	{
		return new Vector3( Lerp( argFrom.x, argTo.x, argT ), Lerp( argFrom.y, argTo.y, argT ), Lerp( argFrom.z, argTo.z, argT ) );
	}

	public static Color Lerp( Color argFrom, Color argTo, float argT )
	{
		return new Color( Lerp( argFrom.r, argTo.r, argT ), Lerp( argFrom.g, argTo.g, argT ), Lerp( argFrom.b, argTo.b, argT ), Lerp( argFrom.a, argTo.a, argT ) );
	}

	/// <summary>
	/// Blends the components along the shorter way round and normalises the result.
	/// </summary>
	public static Quaternion Lerp( Quaternion argFrom, Quaternion argTo, float argT )
	{
		if( Quaternion.Dot( argFrom, argTo ) < 0.0f )
		{
			argTo = new Quaternion( -argTo.x, -argTo.y, -argTo.z, -argTo.w );
		}
		Quaternion result = new Quaternion( Lerp( argFrom.x, argTo.x, argT ), Lerp( argFrom.y, argTo.y, argT ), Lerp( argFrom.z, argTo.z, argT ), Lerp( argFrom.w, argTo.w, argT ) );
		return Quaternion.Normalize( result );
	}

	/// <summary>
	/// Turns the direction through the angle between the two vectors while the length is lerped,
	/// both unclamped. Parallel, opposite or zero vectors fall back to a straight Lerp.
	/// </summary>
	public static Vector3 Slerp( Vector3 argFrom, Vector3 argTo, float argT )
	{
		float fromLength = argFrom.magnitude;
		float toLength = argTo.magnitude;
		if( fromLength < 1e-6f || toLength < 1e-6f )
		{
			return Lerp( argFrom, argTo, argT );
		}

		Vector3 fromDirection = argFrom / fromLength;
		Vector3 toDirection = argTo / toLength;
		float angle = Mathf.Acos( Mathf.Clamp( Vector3.Dot( fromDirection, toDirection ), -1.0f, 1.0f ) );
		float sine = Mathf.Sin( angle );
		if( sine < 1e-6f )
		{
			return Lerp( argFrom, argTo, argT );
		}

		Vector3 direction = fromDirection * ( Mathf.Sin( ( 1.0f - argT ) * angle ) / sine ) + toDirection * ( Mathf.Sin( argT * angle ) / sine );
		return direction * Lerp( fromLength, toLength, argT );
	}

	/// <summary>
	/// Wraps argValue into 0..argCount-1, so -1 with a count of 3 gives 2.
	/// </summary>
	public static int Wrap( int argValue, int argCount )
	{
		int result = argValue % argCount;
		return ( result < 0 ) ? result + argCount : result;
	}

	/// <summary>
	/// The point on the endless line through argStart and argEnd nearest to argPoint.
	/// </summary>
	public static Vector3 LinePointIntersection( Vector3 argStart, Vector3 argEnd, Vector3 argPoint )
	{
		return argStart + ( argEnd - argStart ) * LineParameter( argStart, argEnd, argPoint );
	}

	/// <summary>
	/// As LinePointIntersection, kept between argStart and argEnd.
	/// </summary>
	public static Vector3 LinePointIntersectionClamped( Vector3 argStart, Vector3 argEnd, Vector3 argPoint )
	{
		return argStart + ( argEnd - argStart ) * Mathf.Clamp01( LineParameter( argStart, argEnd, argPoint ) );
	}

	/// <summary>
	/// Distance from argStart to the clamped nearest point, so 0 to the segment's length.
	/// </summary>
	public static float LinePointIntersectionDistanceClamped( Vector3 argStart, Vector3 argEnd, Vector3 argPoint )
	{
		return Mathf.Clamp01( LineParameter( argStart, argEnd, argPoint ) ) * ( argEnd - argStart ).magnitude;
	}

	static float LineParameter( Vector3 argStart, Vector3 argEnd, Vector3 argPoint )
	{
		Vector3 line = argEnd - argStart;
		float lengthSquared = Vector3.Dot( line, line );
		// A zero-length line has every parameter equally near; its start is used.
		if( lengthSquared <= 0.0f )
		{
			return 0.0f;
		}
		return Vector3.Dot( argPoint - argStart, line ) / lengthSquared;
	}

	/// <summary>
	/// The nearest point to argPoint on the open polyline through argPoints. A single point is
	/// returned as it is; with no points argPoint itself comes back.
	/// </summary>
	public static Vector3 ClosestPointToPolyLine( Vector3[] argPoints, Vector3 argPoint )
	{
		if( argPoints == null || argPoints.Length == 0 )
		{
			return argPoint;
		}

		Vector3 closest = argPoints[ 0 ];
		float closestDistance = ( closest - argPoint ).sqrMagnitude;
		for( int i = 1; i < argPoints.Length; i++ )
		{
			Vector3 candidate = LinePointIntersectionClamped( argPoints[ i - 1 ], argPoints[ i ], argPoint );
			float distance = ( candidate - argPoint ).sqrMagnitude;
			if( distance < closestDistance )
			{
				closest = candidate;
				closestDistance = distance;
			}
		}
		return closest;
	}

	/// <summary>
	/// Scales the weights in place so they sum to 1 and returns their sum from before. Negative
	/// weights count as 0; all-zero weights are left as they are.
	/// </summary>
	public static float NormalizeNumberWeights( ref float[] argWeights )
	{
		float total = 0.0f;
		for( int i = 0; i < argWeights.Length; i++ )
		{
			argWeights[ i ] = Mathf.Max( 0.0f, argWeights[ i ] );
			total += argWeights[ i ];
		}

		if( total > 0.0f )
		{
			for( int i = 0; i < argWeights.Length; i++ )
			{
				argWeights[ i ] /= total;
			}
		}
		return total;
	}

	/// <summary>
	/// Picks an index with a chance proportional to its weight, drawing from Random so a set seed
	/// repeats the pick. Zero weights are never picked unless all are zero, when every index is
	/// equally likely. An empty array gives -1.
	/// </summary>
	public static int WeightedRandomNumber( float[] argWeights )
	{
		if( argWeights == null || argWeights.Length == 0 )
		{
			return -1;
		}

		float total = 0.0f;
		for( int i = 0; i < argWeights.Length; i++ )
		{
			total += Mathf.Max( 0.0f, argWeights[ i ] );
		}

		if( total <= 0.0f )
		{
			return Random.Range( 0, argWeights.Length );
		}

		float pick = Random.value * total;
		float sum = 0.0f;
		int last = 0;
		for( int i = 0; i < argWeights.Length; i++ )
		{
			if( argWeights[ i ] <= 0.0f )
			{
				continue;
			}
			sum += argWeights[ i ];
			last = i;
			if( pick < sum )
			{
				return i;
			}
		}
		// A pick equal to the total lands past the end and goes to the last weighted index.
		return last;
	}

	/// <summary>
	/// Linear volume to mixer decibels: 1 is 0 dB, 0.5 about -6 dB, and 0 or less is the mixer
	/// floor of -80 dB.
	/// </summary>
	public static float VolumeToDB( float argVolume )
	{
		if( argVolume <= 0.0001f )
		{
			return -80.0f;
		}
		return Mathf.Max( -80.0f, 20.0f * (float)System.Math.Log10( argVolume ) );
	}
}
