/// <summary>
/// How SegmentRenderer lays out UVs: along the length, or planar relative to the bounds or in
/// absolute units.
/// </summary>
public enum SegmentUVMapping
{
	LengthMapping,
	RelativePlanarMapping,
	AbsolutePlanarMapping
}
