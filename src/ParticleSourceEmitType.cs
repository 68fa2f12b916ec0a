/// <summary>
/// Part of a cone a ParticleSource emits from: its base or its volume, whole or only the shell.
/// </summary>
public enum ParticleSourceEmitType
{
	Base,
	BaseShell,
	Volume,
	VolumeShell
}
