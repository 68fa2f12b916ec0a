/// <summary>
/// Lists colour blend modes numbered 0 and 100, written as multiples of 100.
/// </summary>
public enum ColorMorphBlendMode
{
	Add			= 0 * 100,
	Multiply	= 1 * 100
}
