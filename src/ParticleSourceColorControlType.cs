/// <summary>
/// How a ParticleSourceColorControl gives its colour.
/// </summary>
public enum ParticleSourceColorControlType
{
	Constant,
	Gradient,
	RandomBetweenConstants,
	RandomBetweenGradients
}
