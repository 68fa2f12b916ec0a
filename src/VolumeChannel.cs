/// <summary>
/// SoundFactory volume channels; each name is the channel name, read through ToString.
/// </summary>
public enum VolumeChannel
{
	SoundFX,
	Music
}
