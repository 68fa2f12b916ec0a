/// <summary>
/// Lists droplet kinds, with None at zero as the default value.
/// </summary>
public enum DropletType
{
	None = 0,
	Rainbow = 1,
	Red = 2
}
