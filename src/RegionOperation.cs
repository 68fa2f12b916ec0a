/// <summary>
/// How a colour region combines with the colour already there.
/// </summary>
public enum RegionOperation
{
	Replace,
	Add,
	Subtract,
	Multiply
}
