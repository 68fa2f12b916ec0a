/// <summary>
/// Playback state of a SoundFactoryInstance.
/// </summary>
public enum SoundFactoryInstanceState
{
	Unknown,
	Playing,
	Paused,
	Stopped
}
