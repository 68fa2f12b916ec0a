/// <summary>
/// Kind of a Hazard. A GameEnding hazard reloads the level instead of damaging.
/// </summary>
public enum HazardType
{
	Spikes,
	Laser,
	GameEnding
}
