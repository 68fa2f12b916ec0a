/*
 * Static helpers for rigidbody drag and for aiming projectiles under constant gravity, keeping no
 * state. The firing-vector methods take the offset to the target. They use its x and z as the
 * horizontal distance d and its y as the height. From these they solve for a unit launch direction
 * at a fixed speed, with gravity a positive magnitude pulling down. The range methods run the same
 * equations the other way, turning an elevation angle, or the best angle, into a horizontal
 * distance.
 */
using UnityEngine;

public class bbPhysicsUtility
{
	public static void Drag( Rigidbody rigidbody, float dragCoefficient )
	{
		// Removes a fraction of the velocity on each call; a coefficient of 0.25 leaves 75
		// percent. Values are clamped to 0..1, so a coefficient of 1 stops the body.
		rigidbody.velocity -= rigidbody.velocity * Mathf.Clamp01( dragCoefficient );
	}

	public static bbTrajectoryResult ProjectileFiringVectorHigh( out Vector3 highArc, Vector3 targetOffset, float speed, float gravity  )
	{
		float targetMagSqr2d = targetOffset.x * targetOffset.x + targetOffset.z * targetOffset.z;
		// A target straight above or below has no horizontal direction to aim along, so
		// Vector3.forward is returned with TooClose.
		if( targetMagSqr2d <= Mathf.Epsilon )
		{
			highArc = Vector3.forward;
			return bbTrajectoryResult.TooClose;
		}
		// Writing T for the tangent of the elevation, a path through the target obeys a*T*T - d*T
		// + (a + y) = 0, with a being this value.
		float halfGSqrPerVSqr = gravity * targetMagSqr2d / ( 2.0f * speed * speed );
		float targetMag2D = Mathf.Sqrt( targetMagSqr2d );
		float deltaY = halfGSqrPerVSqr + targetOffset.y;
		// This is the discriminant b^2 - 4ac, with b = -d and c = a + y. Example: v=10, g=10, d=5,
		// y=0 gives a=1.25, c=1.25, so 25 - 6.25 = 18.75.
		float quadraticResult = targetMagSqr2d - 4.0f * halfGSqrPerVSqr * deltaY;
		float invTargetMag2D = 1.0f / targetMag2D;
		// No real angle reaches the target at this speed. The result is then the 45 degree
		// direction toward it, the angle of greatest flat-ground range, reported as TooFar.
		if( quadraticResult <= Mathf.Epsilon )
		{
			highArc.x = targetOffset.x * invTargetMag2D;
			highArc.y = 1.0f;
			highArc.z = targetOffset.z * invTargetMag2D;
			highArc.Normalize();
			return bbTrajectoryResult.TooFar;
		}
		highArc.x = targetOffset.x * invTargetMag2D;
		// The larger root gives the steep arc: with v=10, g=10, d=5, y=0 it is (5 + 4.33) / 2.5 =
		// 3.73, about 75 degrees, before (x/d, T, z/d) is normalised.
		highArc.y = ( targetMag2D + Mathf.Sqrt( quadraticResult ) ) / ( 2.0f * halfGSqrPerVSqr );
		highArc.z = targetOffset.z * invTargetMag2D;
		highArc.Normalize();
		return bbTrajectoryResult.Hit;
	}

	public static bbTrajectoryResult ProjectileFiringVectorLow( out Vector3 lowArc, Vector3 targetOffset, float speed, float gravity  )
	{
		float targetMagSqr2d = targetOffset.x * targetOffset.x + targetOffset.z * targetOffset.z;
		if( targetMagSqr2d <= Mathf.Epsilon )
		{
			lowArc = Vector3.forward;
			return bbTrajectoryResult.TooClose;
		}
		float halfGSqrPerVSqr = gravity * targetMagSqr2d / ( 2.0f * speed * speed );
		float targetMag2D = Mathf.Sqrt( targetMagSqr2d );
		float deltaY = halfGSqrPerVSqr + targetOffset.y;
		float quadraticResult = targetMagSqr2d - 4.0f * halfGSqrPerVSqr * deltaY;
		float invTargetMag2D = 1.0f / targetMag2D;
		if( quadraticResult <= Mathf.Epsilon )
		{
			lowArc.x = targetOffset.x * invTargetMag2D;
			lowArc.y = 1.0f;
			lowArc.z = targetOffset.z * invTargetMag2D;
			lowArc.Normalize();
			return bbTrajectoryResult.TooFar;
		}
		lowArc.x = targetOffset.x * invTargetMag2D;
		// The smaller root gives the flat arc: in the same example it is (5 - 4.33) / 2.5 = 0.27,
		// about 15 degrees.
		lowArc.y = ( targetMag2D - Mathf.Sqrt( quadraticResult ) ) / ( 2.0f * halfGSqrPerVSqr );
		lowArc.z = targetOffset.z * invTargetMag2D;
		lowArc.Normalize();
		return bbTrajectoryResult.Hit;
	}

	public static bool ProjectileFiringVectorMax( out Vector3 maxArc, Vector3 targetOffset, float speed, float gravity  )
	{
		float targetMagSqr2d = targetOffset.x * targetOffset.x + targetOffset.z * targetOffset.z;
		if( targetMagSqr2d <= Mathf.Epsilon )
		{
			maxArc = Vector3.forward;
			return false;
		}
		// Returns false only for a target with no horizontal offset; there is no TooFar case
		// because this angle is computed directly, not solved for.
		float twoGY = -2.0f * gravity * targetOffset.y;
		float vSqr = speed * speed;
		// This value scales the horizontal part of the result, so it is the cosine of the
		// elevation. It is 0.707 (45 degrees) when y is 0, and the vector comes out unit length
		// without a Normalize call.
		float proportionalVertical = Mathf.Sqrt( ( twoGY + vSqr ) / ( twoGY + vSqr + vSqr ) );
		float normaliseScale = proportionalVertical / Mathf.Sqrt( targetMagSqr2d );
		maxArc.x = targetOffset.x * normaliseScale;
		maxArc.y = Mathf.Sqrt( 1.0f - proportionalVertical * proportionalVertical );
		maxArc.z = targetOffset.z * normaliseScale;
		return true;
	}

	public static bbTrajectoryResult ProjectileFiringVectors( out Vector3 lowArc, out Vector3 highArc, Vector3 targetOffset, float speed, float gravity  )
	{
		float targetMagSqr2d = targetOffset.x * targetOffset.x + targetOffset.z * targetOffset.z;
		if( targetMagSqr2d <= Mathf.Epsilon )
		{
			lowArc = highArc = Vector3.forward;
			return bbTrajectoryResult.TooClose;
		}
		float halfGSqrPerVSqr = gravity * targetMagSqr2d / ( 2.0f * speed * speed );
		float targetMag2D = Mathf.Sqrt( targetMagSqr2d );
		float deltaY = halfGSqrPerVSqr + targetOffset.y;
		float quadraticResult = targetMagSqr2d - 4.0f * halfGSqrPerVSqr * deltaY;
		float invTargetMag2D = 1.0f / targetMag2D;
		lowArc.x = targetOffset.x * invTargetMag2D;
		lowArc.y = 0.0f; // a placeholder to show that we will need to normalise later.
		lowArc.z = targetOffset.z * invTargetMag2D;
		// Copies the shared horizontal direction so the two arcs differ only in y.
		highArc = lowArc;
		if( quadraticResult <= Mathf.Epsilon )
		{
			lowArc.y = 1.0f;
			lowArc.Normalize();
			highArc = lowArc;
			return bbTrajectoryResult.TooFar;
		}
		quadraticResult = Mathf.Sqrt( quadraticResult );
		// invTargetMag2D is reused here to hold 1/(2a), the divisor for both roots.
		invTargetMag2D = 1.0f / ( 2.0f * halfGSqrPerVSqr );
		lowArc.y = ( targetMag2D - quadraticResult ) * invTargetMag2D;
		lowArc.Normalize();
		highArc.y = ( targetMag2D + quadraticResult ) * invTargetMag2D;
		highArc.Normalize();
		return bbTrajectoryResult.Hit;
	}

	public static float ProjectileRange( float argElevationAngle, float targetHeightOffset, float speed, float gravity )
	{
		// With no height difference, the flat-ground range v*v*sin(2*angle)/g applies, with the
		// angle in radians; v=10, g=10 at 45 degrees gives 10.
		if( Mathf.Abs( targetHeightOffset ) <= Mathf.Epsilon )
		{
			return ( speed * speed * Mathf.Sin( 2.0f * argElevationAngle ) ) / gravity;
		}
		float vy = speed * Mathf.Sin( argElevationAngle );
		// Otherwise the result is horizontal speed times flight time, where (vy + sqrt(vy*vy -
		// 2*g*h))/g is the time at which the falling projectile reaches height h.
		return ( speed * Mathf.Cos( argElevationAngle ) / gravity ) * ( vy + Mathf.Sqrt( vy * vy - 2.0f * gravity * targetHeightOffset ) );
	}

	public static float ProjectileRangeMax( float targetHeightOffset, float speed, float gravity )
	{
		if( Mathf.Abs( targetHeightOffset ) <= Mathf.Epsilon )
		{
			// The flat-ground best range v*v/g, which is the 45 degree case of ProjectileRange.
			return speed * speed / gravity;
		}
		float twoGY = -2.0f * gravity * targetHeightOffset;
		float vSqr = speed * speed;
		// Uses the same elevation as ProjectileFiringVectorMax: speed * proportionalVertical is
		// the horizontal speed and vy the vertical one.
		float proportionalVertical = Mathf.Sqrt( ( twoGY + vSqr ) / ( twoGY + vSqr + vSqr ) );
		float vy = speed * Mathf.Sqrt( 1.0f - proportionalVertical * proportionalVertical );
		return ( speed * proportionalVertical / gravity ) * ( vy + Mathf.Sqrt( vy * vy - 2.0f * gravity * targetHeightOffset ) );
	}
}
