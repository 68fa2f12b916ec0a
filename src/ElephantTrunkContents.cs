/// <summary>
/// What the elephant holds in its trunk.
/// </summary>
public enum ElephantTrunkContents
{
	Nothing,
	Air
}
