/// <summary>
/// Which parts of a verlet structure an effector works on.
/// </summary>
public enum VerletAffectComponent
{
	Points,
	Joints,
	Both
}
