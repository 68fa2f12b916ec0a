/// <summary>
/// Shape a ParticleSource emits from.
/// </summary>
public enum ParticleSourceShape
{
	Sphere,
	Hemisphere,
	Cone,
	Box,
	Point
}
