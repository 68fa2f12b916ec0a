/// <summary>
/// Whether SegmentRenderer takes normals from each segment's local frame or uses one constant
/// normal.
/// </summary>
public enum SegmentNormal
{
	Local,
	Constant
}
