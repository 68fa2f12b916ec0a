/*
 * Builds sampled curves from control points, then measures and walks the resulting polylines. Each
 * CatmullRomSpline overload sizes one output array, and the matching CatmullRomSplineSegment fills
 * it segment by segment, with neighbouring segments sharing their end samples. The float, Vector2,
 * Vector3 and Vector4 versions differ only in how many components they evaluate. BezierSpline and
 * BezierSplineSegment work the same way with groups of four control points. Length, Lengths and
 * MoveOnPath treat any point array as straight legs, and CatmullRomFunctionSample reads (x, y)
 * knots as a graph of y against x.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class bbPolyLineUtility
{
	/// <summary>
	/// An open curve has one segment per pair of neighbouring knots, and a closed one adds a
	/// segment from the last knot back to the first, so 4 knots give 3 or 4 segments. Fewer than 2
	/// knots when open, or none when closed, return an empty array.
	/// </summary>
	public static float[] CatmullRomSpline( float[] argKnots, int argStepCount, bool argClosed )
	{
		int segmentCount = argKnots.Length - ( argClosed ? 0 : 1 );
		if( segmentCount < 1 )
		{
			return new float[ 0 ];
		}
		
		// Each segment adds argStepCount samples after its start, and the first sample is shared,
		// so 3 segments of 10 steps need 31 entries. With argStepCount 0 the array holds only the
		// first knot.
		float[] spline = new float[ segmentCount * argStepCount + 1 ];		
		for( int segment = 0; segment < segmentCount; ++segment )
		{
			CatmullRomSplineSegment( spline, segment * argStepCount, segment, argKnots, argStepCount, argClosed );
		}
		
		return spline;
	}

	public static Vector2[] CatmullRomSpline( Vector2[] argKnots, int argStepCount, bool argClosed )
	{
		int segmentCount = argKnots.Length - ( argClosed ? 0 : 1 );
		if( segmentCount < 1 )
		{
			return new Vector2[ 0 ];
		}
		
		Vector2[] spline = new Vector2[ segmentCount * argStepCount + 1 ];		
		for( int segment = 0; segment < segmentCount; ++segment )
		{
			CatmullRomSplineSegment( spline, segment * argStepCount, segment, argKnots, argStepCount, argClosed );
		}
		
		return spline;
	}

	public static Vector3[] CatmullRomSpline( Vector3[] argKnots, int argStepCount, bool argClosed )
	{
		int segmentCount = argKnots.Length - ( argClosed ? 0 : 1 );
		if( segmentCount < 1 )
		{
			return new Vector3[ 0 ];
		}
		
		Vector3[] spline = new Vector3[ segmentCount * argStepCount + 1 ];		
		for( int segment = 0; segment < segmentCount; ++segment )
		{
			CatmullRomSplineSegment( spline, segment * argStepCount, segment, argKnots, argStepCount, argClosed );
		}
		
		return spline;
	}

	public static Vector4[] CatmullRomSpline( Vector4[] argKnots, int argStepCount, bool argClosed )
	{
		int segmentCount = argKnots.Length - ( argClosed ? 0 : 1 );
		if( segmentCount < 1 )
		{
			return new Vector4[ 0 ];
		}
		
		Vector4[] spline = new Vector4[ segmentCount * argStepCount + 1 ];		
		for( int segment = 0; segment < segmentCount; ++segment )
		{
			CatmullRomSplineSegment( spline, segment * argStepCount, segment, argKnots, argStepCount, argClosed );
		}
		
		return spline;
	}

	/// <summary>
	/// Writes one segment's samples into argSpline from argStartIndex + 1 to argStartIndex +
	/// argStepCount, so the caller must size the array for them. Segments past the last one, and an
	/// empty knot array, are ignored.
	/// </summary>
	public static void CatmullRomSplineSegment( float[] argSpline, int argStartIndex, int argSegment,  float[] argKnots, int argStepCount, bool argClosed )
	{
		int knotCount = argKnots.Length;
		if( ( argClosed == false && argSegment >= knotCount - 1 ) || ( argClosed && argSegment >= knotCount ) || knotCount == 0 )
		{
			return;
		}
		
		float knot0, knot1, knot2, knot3;
		// Closed curves wrap neighbour indices around the knot array, so segment 0 uses the last
		// knot as its preceding neighbour and the last segment ends at knot 0.
		if( argClosed )
		{
			knot0 = argKnots[ ( argSegment > 0 ) ? argSegment - 1 : knotCount - 1 ];
			knot1 = argKnots[ argSegment ];
			knot2 = argKnots[ ( argSegment + 1 ) % knotCount ];
			knot3 = argKnots[ ( argSegment + 2 ) % knotCount ];
		}
		else
		{
			// Open curves repeat the end knot instead of wrapping, so the first and last segments
			// get a neighbour equal to their own end point.
			knot0 = argKnots[ ( argSegment > 0 ) ? argSegment - 1 : 0 ];
			knot1 = argKnots[ argSegment ];
			knot2 = argKnots[ ( ( argSegment + 1 ) >= knotCount ) ? knotCount - 1 : argSegment + 1 ];
			knot3 = argKnots[ ( ( argSegment + 2 ) >= knotCount ) ? knotCount - 1 : argSegment + 2 ];
		}
		
		// These are the cubic's coefficients, doubled. The sample is 0.5*(2*P1 + (P2-P0)*t +
		// (2*P0-5*P1+4*P2-P3)*t*t + (-P0+3*P1-3*P2+P3)*t*t*t), which is P1 at t = 0 and P2 at t =
		// 1, so the curve passes through every knot.
		float T2x2 = 2.0f * knot1;
		float Ty = -knot0 + knot2;
		float T2y = 2.0f * knot0 - 5.0f * knot1 + 4.0f * knot2 - knot3;
		float T3y = -knot0 + 3.0f * knot1 - 3.0f * knot2 + knot3;
		
		float inverseStepCount = 1.0f / argStepCount;
		// Only segment 0 writes its start sample; every later segment begins on the previous
		// segment's t = 1 sample, which already equals its first knot.
		if( argSegment == 0 )
		{
			argSpline[ argStartIndex ] = knot1;
		}
		
		// Steps run from 1 to argStepCount, so t goes 1/n, 2/n, up to exactly 1; for 4 steps that
		// is 0.25, 0.5, 0.75 and 1.
		for( int step = 1; step <= argStepCount; ++step )
		{
			float normalisedPosition = step * inverseStepCount;
			float normalisedPositionSq = normalisedPosition * normalisedPosition;
			float normalisedPositionCube = normalisedPositionSq * normalisedPosition;
			// Evenly spaced knots 0, 10, 20, 30 make the square and cube terms vanish, so segment
			// 1 at t = 0.5 gives 0.5*(20 + 20*0.5) = 15.
			argSpline[ argStartIndex + step ] = 0.5f * ( T2x2 + Ty * normalisedPosition + T2y * normalisedPositionSq + T3y * normalisedPositionCube );
		}
	}

	/// <summary>
	/// Uses the same neighbour rules and sampling as the float version, with separate coefficients
	/// for x and for y.
	/// </summary>
	public static void CatmullRomSplineSegment( Vector2[] argSpline, int argStartIndex, int argSegment, Vector2[] argKnots, int argStepCount, bool argClosed )
	{
		int knotCount = argKnots.Length;
		if( ( argClosed == false && argSegment >= knotCount - 1 ) || ( argClosed && argSegment >= knotCount ) || knotCount == 0 )
		{
			return;
		}
		
		Vector2 knot0, knot1, knot2, knot3;
		if( argClosed )
		{
			knot0 = argKnots[ ( argSegment > 0 ) ? argSegment - 1 : knotCount - 1 ];
			knot1 = argKnots[ argSegment ];
			knot2 = argKnots[ ( argSegment + 1 ) % knotCount ];
			knot3 = argKnots[ ( argSegment + 2 ) % knotCount ];
		}
		else
		{
			knot0 = argKnots[ ( argSegment > 0 ) ? argSegment - 1 : 0 ];
			knot1 = argKnots[ argSegment ];
			knot2 = argKnots[ ( ( argSegment + 1 ) >= knotCount ) ? knotCount - 1 : argSegment + 1 ];
			knot3 = argKnots[ ( ( argSegment + 2 ) >= knotCount ) ? knotCount - 1 : argSegment + 2 ];
		}
		
		// x components:
		float T2x2 = 2.0f * knot1.x;
		float Tx = -knot0.x + knot2.x;
		float T2x = 2.0f * knot0.x - 5.0f * knot1.x + 4.0f * knot2.x - knot3.x;
		float T3x = -knot0.x + 3.0f * knot1.x - 3.0f * knot2.x + knot3.x;
		// y components:
		float T2y2 = 2.0f * knot1.y;
		float Ty = -knot0.y + knot2.y;
		float T2y = 2.0f * knot0.y - 5.0f * knot1.y + 4.0f * knot2.y - knot3.y;
		float T3y = -knot0.y + 3.0f * knot1.y - 3.0f * knot2.y + knot3.y;
		
		float inverseStepCount = 1.0f / argStepCount;
		if( argSegment == 0 )
		{
			argSpline[ argStartIndex ] = knot1;
		}
		
		for( int step = 1; step <= argStepCount; ++step )
		{
			float normalisedPosition = step * inverseStepCount;
			float normalisedPositionSq = normalisedPosition * normalisedPosition;
			float normalisedPositionCube = normalisedPositionSq * normalisedPosition;
			
			argSpline[ argStartIndex + step ] = new Vector2( 0.5f * ( T2x2 + Tx * normalisedPosition + T2x * normalisedPositionSq + T3x * normalisedPositionCube ), 0.5f * ( T2y2 + Ty * normalisedPosition + T2y * normalisedPositionSq + T3y * normalisedPositionCube ) );
		}
	}

	/// <summary>
	/// Applies the same per-component evaluation to three components; CatmullRomSplineSample
	/// computes one point with the same formula using vector arithmetic.
	/// </summary>
	public static void CatmullRomSplineSegment( Vector3[] argSpline, int argStartIndex, int argSegment, Vector3[] argKnots, int argStepCount, bool argClosed )
	{
		int knotCount = argKnots.Length;
		if( ( argClosed == false && argSegment >= knotCount - 1 ) || ( argClosed && argSegment >= knotCount ) || knotCount == 0 )
		{
			return;
		}
		
		Vector3 knot0, knot1, knot2, knot3;
		if( argClosed )
		{
			knot0 = argKnots[ ( argSegment > 0 ) ? argSegment - 1 : knotCount - 1 ];
			knot1 = argKnots[ argSegment ];
			knot2 = argKnots[ ( argSegment + 1 ) % knotCount ];
			knot3 = argKnots[ ( argSegment + 2 ) % knotCount ];
		}
		else
		{
			knot0 = argKnots[ ( argSegment > 0 ) ? argSegment - 1 : 0 ];
			knot1 = argKnots[ argSegment ];
			knot2 = argKnots[ ( ( argSegment + 1 ) >= knotCount ) ? knotCount - 1 : argSegment + 1 ];
			knot3 = argKnots[ ( ( argSegment + 2 ) >= knotCount ) ? knotCount - 1 : argSegment + 2 ];
		}
		
		// x components:
		float T2x2 = 2.0f * knot1.x;
		float Tx = -knot0.x + knot2.x;
		float T2x = 2.0f * knot0.x - 5.0f * knot1.x + 4.0f * knot2.x - knot3.x;
		float T3x = -knot0.x + 3.0f * knot1.x - 3.0f * knot2.x + knot3.x;
		// y components:
		float T2y2 = 2.0f * knot1.y;
		float Ty = -knot0.y + knot2.y;
		float T2y = 2.0f * knot0.y - 5.0f * knot1.y + 4.0f * knot2.y - knot3.y;
		float T3y = -knot0.y + 3.0f * knot1.y - 3.0f * knot2.y + knot3.y;
		// z components:
		float T2z2 = 2.0f * knot1.z;
		float Tz = -knot0.z + knot2.z;
		float T2z = 2.0f * knot0.z - 5.0f * knot1.z + 4.0f * knot2.z - knot3.z;
		float T3z = -knot0.z + 3.0f * knot1.z - 3.0f * knot2.z + knot3.z;
		
		float inverseStepCount = 1.0f / argStepCount;
		if( argSegment == 0 )
		{
			argSpline[ argStartIndex ] = knot1;
		}
		
		for( int step = 1; step <= argStepCount; ++step )
		{
			float normalisedPosition = step * inverseStepCount;
			float normalisedPositionSq = normalisedPosition * normalisedPosition;
			float normalisedPositionCube = normalisedPositionSq * normalisedPosition;
			
			argSpline[ argStartIndex + step ] = new Vector3( 0.5f * ( T2x2 + Tx * normalisedPosition + T2x * normalisedPositionSq + T3x * normalisedPositionCube ), 0.5f * ( T2y2 + Ty * normalisedPosition + T2y * normalisedPositionSq + T3y * normalisedPositionCube ), 0.5f * ( T2z2 + Tz * normalisedPosition + T2z * normalisedPositionSq + T3z * normalisedPositionCube ) );
		}
	}

	/// <summary>
	/// Samples one segment of the Catmull-Rom curve through the knots at argTime, 0 at knot
	/// argSegment and 1 at the next knot, with the same neighbour rules as CatmullRomSplineSegment.
	/// Returns false, with argOutput zero, when the segment is out of range.
	/// </summary>
	public static bool CatmullRomSplineSample( out Vector3 argOutput, Vector3[] argKnots, int argSegment, float argTime, bool argClosed )
	{
		argOutput = Vector3.zero;
		int knotCount = argKnots.Length;
		if( argSegment < 0 || ( argClosed == false && argSegment >= knotCount - 1 ) || ( argClosed && argSegment >= knotCount ) || knotCount == 0 )
		{
			return false;
		}
		
		Vector3 knot0, knot1, knot2, knot3;
		if( argClosed )
		{
			knot0 = argKnots[ ( argSegment > 0 ) ? argSegment - 1 : knotCount - 1 ];
			knot1 = argKnots[ argSegment ];
			knot2 = argKnots[ ( argSegment + 1 ) % knotCount ];
			knot3 = argKnots[ ( argSegment + 2 ) % knotCount ];
		}
		else
		{
			knot0 = argKnots[ ( argSegment > 0 ) ? argSegment - 1 : 0 ];
			knot1 = argKnots[ argSegment ];
			knot2 = argKnots[ ( ( argSegment + 1 ) >= knotCount ) ? knotCount - 1 : argSegment + 1 ];
			knot3 = argKnots[ ( ( argSegment + 2 ) >= knotCount ) ? knotCount - 1 : argSegment + 2 ];
		}
		
		// argTime is not clamped, so values outside 0..1 continue the cubic beyond the segment's
		// two knots.
		float t = argTime;
		float tSq = t * t;
		float tCube = tSq * t;
		argOutput = 0.5f * ( 2.0f * knot1 + ( -knot0 + knot2 ) * t + ( 2.0f * knot0 - 5.0f * knot1 + 4.0f * knot2 - knot3 ) * tSq + ( -knot0 + 3.0f * knot1 - 3.0f * knot2 + knot3 ) * tCube );
		return true;
	}

	/// <summary>
	/// Applies the same evaluation to four components, adding w.
	/// </summary>
	public static void CatmullRomSplineSegment( Vector4[] argSpline, int argStartIndex, int argSegment, Vector4[] argKnots, int argStepCount, bool argClosed )
	{
		int knotCount = argKnots.Length;
		if( ( argClosed == false && argSegment >= knotCount - 1 ) || ( argClosed && argSegment >= knotCount ) || knotCount == 0 )
		{
			return;
		}
		
		Vector4 knot0, knot1, knot2, knot3;
		if( argClosed )
		{
			knot0 = argKnots[ ( argSegment > 0 ) ? argSegment - 1 : knotCount - 1 ];
			knot1 = argKnots[ argSegment ];
			knot2 = argKnots[ ( argSegment + 1 ) % knotCount ];
			knot3 = argKnots[ ( argSegment + 2 ) % knotCount ];
		}
		else
		{
			knot0 = argKnots[ ( argSegment > 0 ) ? argSegment - 1 : 0 ];
			knot1 = argKnots[ argSegment ];
			knot2 = argKnots[ ( ( argSegment + 1 ) >= knotCount ) ? knotCount - 1 : argSegment + 1 ];
			knot3 = argKnots[ ( ( argSegment + 2 ) >= knotCount ) ? knotCount - 1 : argSegment + 2 ];
		}
		
		// x components:
		float T2x2 = 2.0f * knot1.x;
		float Tx = -knot0.x + knot2.x;
		float T2x = 2.0f * knot0.x - 5.0f * knot1.x + 4.0f * knot2.x - knot3.x;
		float T3x = -knot0.x + 3.0f * knot1.x - 3.0f * knot2.x + knot3.x;
		// y components:
		float T2y2 = 2.0f * knot1.y;
		float Ty = -knot0.y + knot2.y;
		float T2y = 2.0f * knot0.y - 5.0f * knot1.y + 4.0f * knot2.y - knot3.y;
		float T3y = -knot0.y + 3.0f * knot1.y - 3.0f * knot2.y + knot3.y;
		// z components:
		float T2z2 = 2.0f * knot1.z;
		float Tz = -knot0.z + knot2.z;
		float T2z = 2.0f * knot0.z - 5.0f * knot1.z + 4.0f * knot2.z - knot3.z;
		float T3z = -knot0.z + 3.0f * knot1.z - 3.0f * knot2.z + knot3.z;
		// w components:
		float T2w2 = 2.0f * knot1.w;
		float Tw = -knot0.w + knot2.w;
		float T2w = 2.0f * knot0.w - 5.0f * knot1.w + 4.0f * knot2.w - knot3.w;
		float T3w = -knot0.w + 3.0f * knot1.w - 3.0f * knot2.w + knot3.w;
		
		float inverseStepCount = 1.0f / argStepCount;
		if( argSegment == 0 )
		{
			argSpline[ argStartIndex ] = knot1;
		}
		
		for( int step = 1; step <= argStepCount; ++step )
		{
			float normalisedPosition = step * inverseStepCount;
			float normalisedPositionSq = normalisedPosition * normalisedPosition;
			float normalisedPositionCube = normalisedPositionSq * normalisedPosition;
			
			argSpline[ argStartIndex + step ] = new Vector4( 0.5f * ( T2x2 + Tx * normalisedPosition + T2x * normalisedPositionSq + T3x * normalisedPositionCube ), 0.5f * ( T2y2 + Ty * normalisedPosition + T2y * normalisedPositionSq + T3y * normalisedPositionCube ), 0.5f * ( T2z2 + Tz * normalisedPosition + T2z * normalisedPositionSq + T3z * normalisedPositionCube ), 0.5f * ( T2w2 + Tw * normalisedPosition + T2w * normalisedPositionSq + T3w * normalisedPositionCube ) );
		}
	}

	/// <summary>
	/// Draws one line per neighbouring pair of points, so fewer than two points draw nothing; each
	/// line lasts Debug.DrawLine's default duration of one frame.
	/// </summary>
	public static void DebugDraw( Vector3[] argSpline, Color argColor )
	{
		for( int i = 1, iL = argSpline.Length; i < iL; ++i )
		{
			Debug.DrawLine( argSpline[ i - 1 ], argSpline[ i ], argColor );
		}
	}

	/// <summary>
	/// Sums the straight distances between consecutive points, so (0,0,0), (3,4,0), (3,4,12)
	/// measures 5 + 12 = 17. Fewer than two points give 0.
	/// </summary>
	public static float Length( Vector3[] argSpline )
	{
		float result = 0.0f;
		for( int i = 1, iL = argSpline.Length; i < iL; ++i )
		{
			result += Vector3.Distance( argSpline[ i - 1 ], argSpline[ i ] );
		}
		return result;
	}

	/// <summary>
	/// Returns one entry per leg, result[i] being the distance from point i to point i + 1, and
	/// accumulates them in argTotalLength. Fewer than two points give an empty array and a total of
	/// 0.
	/// </summary>
	public static float[] Lengths( out float argTotalLength, Vector3[] argSpline )
	{
		argTotalLength = 0.0f;
		
		int iL = argSpline.Length - 1;
		if( iL < 1 )
		{
			return new float[ 0 ];
		}
		
		float[] result = new float[ iL ];
		for( int i = 0; i < iL; ++i )
		{
			result[ i ] = Vector3.Distance( argSpline[ i ], argSpline[ i + 1 ] );
			
			argTotalLength += result[ i ];
		}
		return result;
	}

	// Moving a fixed distance along a path of line segments.
	// returns the number of points that were crossed.
	public static int MoveOnPath( out Vector3 argPosition, out Vector3 argDirection, Vector3[] argWaypoints, int argStartIndex, Vector3 argStartPosition, float argDistance )
	{
		// argStartIndex is the next waypoint to head for, and argStartPosition is the current
		// point, which need not lie on a waypoint. Each leg runs from the current position to that
		// waypoint.
		int waypointsLength = argWaypoints.Length;
		
		int wayPointIndex = argStartIndex;
		
		// Starts at 1 so that when no leg is walked, because the distance is about zero or the
		// index is past the end, the final division leaves argDirection as Vector3.forward.
		float legLength = 1.0f;
		
		// Distance still to travel along the path.
		float remainingDist = argDistance;
		argPosition = argStartPosition;
		argDirection = Vector3.forward;
		while( remainingDist > Mathf.Epsilon && wayPointIndex < waypointsLength )
		{
			argDirection = argWaypoints[ wayPointIndex ] - argPosition;
			legLength = argDirection.magnitude;
			// A leg longer than the distance left ends the walk part way along it. A leg of
			// exactly the remaining length is walked in full and counts as crossed.
			if( legLength > remainingDist )
			{
				argPosition = argPosition + argDirection * ( remainingDist / legLength );
				break;
			}
			// Example: from the origin, with waypoints (0,0,3) and (0,0,10) and a distance of 5,
			// the first leg of 3 is crossed and 2 is left. The walk then stops at (0,0,5) facing
			// forward and returns 1.
			argPosition = argWaypoints[ wayPointIndex ];
			remainingDist -= legLength;
			
			// Move up an index to the next waypoint.
			++wayPointIndex;
		}
		// If the last leg walked has zero length, legLength is 0 and the direction stays a zero vector.
		if( legLength > 0.0f )
		{
			argDirection = argDirection * ( 1.0f / legLength );
		}
		
		// Running out of waypoints stops the walk on the last one, so the count is at most the
		// number of waypoints from argStartIndex onward.
		return wayPointIndex - argStartIndex;
	}

	/// <summary>
	/// Builds one segment per full group of four knots, sized like CatmullRomSpline with one shared
	/// first sample.
	/// </summary>
	static public Vector3[] BezierSpline( Vector3[] knots, int stepCount, bool closed )
	{
		int segmentCount = knots.Length / 4;
		if( segmentCount < 1 )
		{
			return new Vector3[ 0 ];
		}
		
		Vector3[] spline = new Vector3[ segmentCount * stepCount + 1 ];
		for( int segment = 0; segment < segmentCount; ++segment )
		{
			BezierSplineSegment( spline, segment * stepCount, segment, knots, stepCount, closed );
		}
		
		return spline;
	}

	/// <summary>
	/// Treats the knots as independent groups of four cubic Bezier control points, so segment s
	/// uses knots 4s to 4s+3. BezierSpline uses one segment per group of four knots.
	/// </summary>
	static public void BezierSplineSegment( Vector3[] spline, int startIndex, int segment, Vector3[] knots, int stepCount, bool closed )
	{
		int knotCount = knots.Length;
		if( knots.Length % 4 != 0 )
		{
			Debug.LogWarning( string.Format( "Bezier knot count must be divisible by 4, got {0} (knots.Length)", knots.Length ) );
			return;
		}
		if( knots.Length / 4 <= segment )
		{
			Debug.LogWarning( string.Format( "Segment out of range, max {0} got {1} (knots.Length)", knots.Length / 4, segment ) );
			return;
		}
		// Only the start index is checked; the caller must also leave room up to startIndex +
		// stepCount.
		if( spline.Length <= startIndex )
		{
			Debug.LogWarning( string.Format( "StartIndex out of range, max {0} got {1} (spline.Length)", spline.Length, startIndex ) );
			return;
		}
		
		Vector3 knot0 = Vector3.zero;
		Vector3 knot1 = Vector3.zero;
		Vector3 knot2 = Vector3.zero;
		Vector3 knot3 = Vector3.zero;
		if( closed )
		{
			knot0 = knots[ segment * 4 ];
			knot1 = knots[ ( segment * 4 + 1 ) % knotCount ];
			knot2 = knots[ ( segment * 4 + 2 ) % knotCount ];
			knot3 = knots[ ( segment * 4 + 3 ) % knotCount ];
		}
		else
		{
			knot0 = knots[ segment * 4 ];
			knot1 = knots[ segment * 4 + 1 ];
			knot2 = knots[ segment * 4 + 2 ];
			knot3 = knots[ segment * 4 + 3 ];
		}
		
		// x components:
		float Tx = 3.0f * ( knot1.x - knot0.x );
		float T2x = 3.0f * ( knot2.x - knot1.x ) - Tx;
		float T3x = knot3.x - knot0.x - Tx - T2x;
		// y components:
		float Ty = 3.0f * ( knot1.y - knot0.y );
		float T2y = 3.0f * ( knot2.y - knot1.y ) - Ty;
		float T3y = knot3.y - knot0.y - Ty - T2y;
		// z components:
		float Tz = 3.0f * ( knot1.z - knot0.z );
		float T2z = 3.0f * ( knot2.z - knot1.z ) - Tz;
		float T3z = knot3.z - knot0.z - Tz - T2z;
		
		float inverseStepCount = 1.0f / stepCount;
		// Only segment 0 writes its start sample. Each later segment begins on the previous
		// group's fourth knot, so a later group's first knot is never sampled itself.
		if( segment == 0 )
		{
			spline[ startIndex ] = knot0;
		}
		
		for( int step = 1; step <= stepCount; ++step )
		{
			float normalisedPosition = step * inverseStepCount;
			float normalisedPositionSq = normalisedPosition * normalisedPosition;
			float normalisedPositionCube = normalisedPositionSq * normalisedPosition;
			
			// With knots (0,0,0), (0,3,0), (3,3,0), (3,0,0) the x coefficients are c = 0, b = 9
			// and a = -6, so x at t = 0.5 is -0.75 + 2.25 = 1.5.
			spline[ startIndex + step ] = new Vector3( T3x * normalisedPositionCube + T2x * normalisedPositionSq + Tx * normalisedPosition + knot0.x, T3y * normalisedPositionCube + T2y * normalisedPositionSq + Ty * normalisedPosition + knot0.y, T3z * normalisedPositionCube + T2z * normalisedPositionSq + Tz * normalisedPosition + knot0.z );
		}
	}

	/// <summary>
	/// Orders knots by ascending x for CatmullRomFunctionSample.
	/// </summary>
	private static System.Comparison<Vector2> knotSorter = (a, b) => a.x.CompareTo(b.x);

    /// <summary>
    /// Reads the knots as points of a graph y(x) and returns y at argTime, using Catmull-Rom
    /// interpolation between the two knots around it. Returns false only for a null or empty array.
    /// </summary>
    public static bool CatmullRomFunctionSample(out float output, Vector2[] argKnots, float argTime)
    {
        if (argKnots == null)
        {
            output = 0.0f;
            return false;
        }

		// Copies the knots into a new list, so sorting and rescaling leave the caller's array
		// untouched.
		List<Vector2> knots = new List<Vector2>(argKnots);

        int count = knots.Count;

		if (count < 1)
        {
			output = 0.0f;
            return false;
        }

		// A single knot is treated as a constant function.
		if (count < 2)
        {
			output = knots[ 0 ].y;
			return true;
        }

		// sort the knots by x component, and normalise.
		knots.Sort(knotSorter);

		// The last sorted knot has the largest x. Dividing argTime by the same value keeps it on
		// the knots' scale, with the last knot at 1.
		float maxX = knots[ count - 1 ].x;
		
		for( int i = 0; i < count; ++i )
		{
			// Only x is divided by maxX; y is kept as it is. A maxX of 0 gives infinity or NaN.
			knots[ i ] = new Vector2( knots[ i ].x / maxX, knots[ i ].y );
		}

		// loop the time around so that it's between the clipping x values.
		argTime /= maxX;

		// Times past the last knot wrap around: with the last knot at x = 4, an argTime of 5
		// becomes 1.25 and then 0.25. Negative times are not wrapped.
		if( argTime > 1.0f )
		{
			argTime %= 1.0f;
		}

		// find the right bit of curve to resolve
        int firstKey = -1;
        for (int i = 0; i < count - 1; ++i)
        {
			// Meeting a knot beyond argTime before any bracket means argTime lies left of the
			// first knot, so that knot's y is returned unchanged.
			if( knots[ i ].x > argTime )
			{
				output = knots[ i ].y;
				return true;
			}

			if (knots[i].x <= argTime && knots[i + 1].x >= argTime)
            {
				firstKey = i;
				break;
            }
        }

		// Without a bracket, the last knot's y is returned.
		if( firstKey < 0 )
		{
			output = knots[ count - 1 ].y;
			return true;
		}

		// resolve the chosen curve
		argTime = Mathf.InverseLerp(knots[firstKey].x, knots[firstKey + 1].x, argTime);

		// Neighbours are clamped at the ends as for an open spline, and only y values enter the
		// cubic. The x spacing only chooses the segment and, through InverseLerp, the local time
		// from 0 to 1.
		Vector2 knot0 = knots[firstKey > 0 ? firstKey - 1 : 0];
		Vector2 knot1 = knots[firstKey];
		Vector2 knot2 = knots[firstKey + 1 >= count ? count - 1 : firstKey + 1];
		Vector2 knot3 = knots[firstKey + 2 >= count ? count - 1 : firstKey + 2];
		
		float T2y2 = 2.0f * knot1.y;
		float Ty = -knot0.y + knot2.y;
		float T2y = 2.0f * knot0.y - 5.0f * knot1.y + 4.0f * knot2.y - knot3.y;
		float T3y = -knot0.y + 3.0f * knot1.y - 3.0f * knot2.y + knot3.y;

		float normalisedPosition = argTime;
		float normalisedPositionSq = normalisedPosition * normalisedPosition;
		float normalisedPositionCube = normalisedPositionSq * normalisedPosition;

		// With knots (0,0), (1,1), (2,0), (4,2) and argTime 3, x scales to 0, 0.25, 0.5 and 1.
		// Time 0.75 falls between 0.5 and 1 at local 0.5, and y = 0.5*(0.5 + 8*0.25 - 5*0.125) =
		// 0.9375.
		output = 0.5f * ( T2y2 + Ty * normalisedPosition + T2y * normalisedPositionSq + T3y * normalisedPositionCube );

		return true;
	}
}
