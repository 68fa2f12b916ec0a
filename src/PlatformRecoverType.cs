/// <summary>
/// What a collapsed CrumblingPlatform does: recover after its inactive time, or switch its object
/// off.
/// </summary>
public enum PlatformRecoverType
{
	RecoverTimed,
	Disable
}
