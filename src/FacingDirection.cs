/// <summary>
/// Which way a launched character faces. Left and Right are the controller's directionX values;
/// None leaves the facing alone and Automatic follows the launcher's flip.
/// </summary>
public enum FacingDirection
{
	Left = -1,
	None = 0,
	Right = 1,
	Automatic = 2
}
