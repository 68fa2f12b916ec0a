using UnityEngine;
using System.Text;

/// <summary>
/// String extension.
/// </summary>
public static class StringExt 
{
    /// <summary>
    /// Convert test into camel case, with the first character converted to lowercase
    /// </summary>
    /// <returns>The camel case.</returns>
    /// <param name="input">Input.</param>
	public static string ToCamelCase ( this string input ) 
	{
		// Splitting on single spaces; runs of spaces make empty parts, which are skipped below.
		string [] splits = input.Split ( ' ' ) ;
		StringBuilder builder = new StringBuilder () ;

		for ( int i = 0 ; i < splits.Length ; i++ )
		{
			// An empty part is skipped, but i still counts, so with a leading space the first word
			// gets an upper-case first letter.
			if ( splits[i].Length == 0 ) continue ;

			// Only the first letter changes case; the rest stays as is, e.g. "Hello WORLD" gives
			// "helloWORLD".
			string first = splits[i].Substring ( 0 , 1 ) ;
			string rest = splits[i].Substring ( 1 , splits[i].Length - 1 ) ;

			if ( i > 0 ) 
				builder.Append (first.ToUpper () + rest) ;
			else 
				builder.Append (first.ToLower () + rest) ;
		}
		
		return builder.ToString () ;
	}	
}
