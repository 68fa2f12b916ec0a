/// <summary>
/// Which field of a BBTileInstanceParameter holds its value.
/// </summary>
public enum TileInstanceValueType
{
	Integer,
	Boolean,
	Float,
	String,
	Vector,
	GridReference
}
