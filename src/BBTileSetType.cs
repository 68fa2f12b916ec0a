/// <summary>
/// Lists tile set kinds, with Basic at zero as the default value.
/// </summary>
public enum BBTileSetType
{
	Basic = 0,
	Direct,
	HalfTile
}
