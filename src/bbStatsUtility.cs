using UnityEngine;

public class bbStatsUtility
{
	/// <summary>
	/// Appends argValue to a rolling window of at most argMaxLength values and outputs their mean.
	/// A single value is returned as it is.
	/// </summary>
	public static Vector3[] AppendedAverage( out Vector3 argResult, Vector3[] argValues, Vector3 argValue, int argMaxLength )
	{
		Vector3[] result = AppendedSum( out argResult, argValues, argValue, argMaxLength );
		int count = result.Length;
		if( count > 1 )
		{
			argResult = argResult * ( 1.0f / count );
		}
		return result;
	}

	/// <summary>
	/// Appends argValue and returns the window along with its sum. When the window is already full,
	/// the caller's array is shifted in place and returned. Otherwise a new array is returned.
	/// </summary>
	public static Vector3[] AppendedSum( out Vector3 argResult, Vector3[] argValues, Vector3 argValue, int argMaxLength )
	{
		argResult = argValue;

		if( argMaxLength < 1 )
		{
			return new Vector3[ 0 ];
		}
		
		int length = argValues == null ? 0 : argValues.Length;
		
		// copy all values if the result is a new array
		if( length != argMaxLength )
		{
			// determine the new length & where to copy elements from
			int newLength = length + 1;
			if( newLength > argMaxLength )
			{
				newLength = argMaxLength;
			}

			// When the window shrinks, this is newLength. The loop below starts at 1, so it copies
			// only the last newLength-1 old values, which leaves room for argValue.
			int lengthToCopy = length < newLength ? length : newLength;
			
			// create the new array & copy the old values to it.
			Vector3[] result = new Vector3[ newLength ];
			// Example: 5 old values with a maximum of 3 gives leftOver 2, and this copies old
			// values 3 and 4.
			if( length > newLength )
			{
				int leftOver = length - newLength;
				for( int i = 1; i < lengthToCopy; ++i )
				{
					argResult += argValues[ i + leftOver ];
					result[ i - 1 ] = argValues[ i + leftOver ];
				}
			}
			else
			{
				for( int i = 0; i < lengthToCopy; ++i )
				{
					argResult += argValues[ i ];
					result[ i ] = argValues[ i ];
				}
			}
			result[ newLength - 1 ] = argValue;
			return result;
		}
		
		// shift the elements down, & append the new value to the end
		for( int i = 1; i < length; ++i )
		{
			argResult += argValues[ i ];
			argValues[ i - 1 ] = argValues[ i ];
		}
		argValues[ length - 1 ] = argValue;
		return argValues;
	}

	public static Vector3 Sum( Vector3[] argValues )
	{
		Vector3 result;
		result = new Vector3();
		for( int i = 0, iL = argValues.Length; i < iL; ++i )
		{
			result += argValues[ i ];
		}
		return result;
	}

	public static float[] AppendedAverage( out float argResult, float[] argValues, float argValue, int argMaxLength )
	{
		float[] result = AppendedSum( out argResult, argValues, argValue, argMaxLength );
		int count = result.Length;
		if( count > 1 )
		{
			argResult = argResult * ( 1.0f / count );
		}
		return result;
	}

	public static float[] AppendedSum( out float argResult, float[] argValues, float argValue, int argMaxLength )
	{
		argResult = argValue;

		if( argMaxLength < 1 )
		{
			return new float[ 0 ];
		}
		
		int length = argValues == null ? 0 : argValues.Length;
		
		// copy all values if the result is a new array
		if( length != argMaxLength )
		{
			// determine the new length & where to copy elements from
			int newLength = length + 1;
			if( newLength > argMaxLength )
			{
				newLength = argMaxLength;
			}

			int lengthToCopy = length < newLength ? length : newLength;
			
			// create the new array & copy the old values to it.
			float[] result = new float[ newLength ];
			if( length > newLength )
			{
				int leftOver = length - newLength;
				for( int i = 1; i < lengthToCopy; ++i )
				{
					argResult += argValues[ i + leftOver ];
					result[ i - 1 ] = argValues[ i + leftOver ];
				}
			}
			else
			{
				for( int i = 0; i < lengthToCopy; ++i )
				{
					argResult += argValues[ i ];
					result[ i ] = argValues[ i ];
				}
			}
			result[ newLength - 1 ] = argValue;
			return result;
		}
		
		// shift the elements down, & append the new value to the end
		for( int i = 1; i < length; ++i )
		{
			argResult += argValues[ i ];
			argValues[ i - 1 ] = argValues[ i ];
		}
		argValues[ length - 1 ] = argValue;
		return argValues;
	}

	public static float Sum( float[] argValues )
	{
		float result = 0.0f;
		for( int i = 0, iL = argValues.Length; i < iL; ++i )
		{
			result += argValues[ i ];
		}
		return result;
	}
}
