/// <summary>
/// Whether a CrumblingPlatform starts crumbling when something lands on it or when it leaves.
/// </summary>
public enum PlatformCrumbleType
{
	CrumbleOnEnter,
	CrumbleOnExit
}
