/// <summary>
/// The message in which a SoundFactorySpawner starts its sound.
/// </summary>
public enum SoundFactorySpawnType
{
	Awake,
	Enable,
	Start
}
