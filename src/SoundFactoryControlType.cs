/// <summary>
/// How a SoundFactoryControl gives its value: not at all, a constant, a curve over the sound's
/// time, or a per-sound random blend between two constants or two curves.
/// </summary>
public enum SoundFactoryControlType
{
	None,
	Constant,
	Curve,
	RandomBetweenConstants,
	RandomBetweenCurves
}
