/*
 * Splits strings around a separator character: Split cuts at the first occurrence, while Trailing
 * keeps what follows the last one. Split("a.b.c", '.') gives "a" and "b.c", and Trailing gives
 * "c".
 */
using UnityEngine;

public class bbStringUtility
{
	public static bool Split( out string argLeading, out string argTrailing, string argValue, char argChar )
	{
		int index = argValue.IndexOf( argChar );
		if( index < 0 )
		{
			// Without the separator, both outputs are empty and false is returned.
			argLeading = string.Empty;
			argTrailing = string.Empty;
			return false;
		}

		argLeading = argValue.Substring( 0, index );
		argTrailing = argValue.Substring( index + 1 );
		return true;
	}

	public static string Trailing( string argValue, char argChar )
	{
		return Trailing( argValue, argChar, string.Empty );
	}

	public static string Trailing( string argValue, char argChar, string argDefaultValue )
	{
		int index = argValue.LastIndexOf( argChar );
		if( index < 0 )
		{
			return argDefaultValue;
		}

		return argValue.Substring( index + 1 );
	}
}
