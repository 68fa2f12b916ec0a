/// <summary>
/// How a ParticleSourceFloatControl gives its value.
/// </summary>
public enum ParticleSourceNumberControlType
{
	Constant,
	Curve,
	RandomBetweenConstants,
	RandomBetweenCurves
}
