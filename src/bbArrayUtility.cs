using System;

/// <summary>
/// Array edits that return a new array and leave the one passed in untouched. A null array is
/// treated as empty.
/// </summary>
public class bbArrayUtility<T>
{
	public static T[] Appended( T[] argArray, T argItem )
	{
		return Inserted( argArray, Length( argArray ), argItem );
	}

	/// <summary>
	/// Leaves out argCount items from argIndex on; the part past the end is ignored, so an index
	/// beyond the end removes nothing.
	/// </summary>
	public static T[] Deleted( T[] argArray, int argIndex, int argCount )
	{
		int length = Length( argArray );
		int start = Math.Max( 0, Math.Min( argIndex, length ) );
		int count = Math.Max( 0, Math.Min( argCount, length - start ) );
		T[] result = new T[ length - count ];
		if( length > 0 )
		{
			Array.Copy( argArray, 0, result, 0, start );
			Array.Copy( argArray, start + count, result, start, length - start - count );
		}
		return result;
	}

	/// <summary>
	/// argItem ends up at argIndex, kept within 0 and the length.
	/// </summary>
	public static T[] Inserted( T[] argArray, int argIndex, T argItem )
	{
		int length = Length( argArray );
		int index = Math.Max( 0, Math.Min( argIndex, length ) );
		T[] result = new T[ length + 1 ];
		if( length > 0 )
		{
			Array.Copy( argArray, 0, result, 0, index );
			Array.Copy( argArray, index, result, index + 1, length - index );
		}
		result[ index ] = argItem;
		return result;
	}

	/// <summary>
	/// Keeps the leading items that fit; new slots hold default values.
	/// </summary>
	public static T[] Resized( T[] argArray, int argLength )
	{
		T[] result = new T[ Math.Max( 0, argLength ) ];
		if( argArray != null )
		{
			Array.Copy( argArray, result, Math.Min( argArray.Length, result.Length ) );
		}
		return result;
	}

	/// <summary>
	/// Index of the first item argMatch accepts, or -1.
	/// </summary>
	public static int FindIndex( T[] argArray, Predicate<T> argMatch )
	{
		return ( argArray == null ) ? -1 : Array.FindIndex( argArray, argMatch );
	}

	/// <summary>
	/// Every item argMatch rejects, in order.
	/// </summary>
	public static T[] RemovedAll( T[] argArray, Predicate<T> argMatch )
	{
		return ( argArray == null ) ? new T[ 0 ] : Array.FindAll( argArray, item => !argMatch( item ) );
	}

	static int Length( T[] argArray )
	{
		return ( argArray == null ) ? 0 : argArray.Length;
	}
}
