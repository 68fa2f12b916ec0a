/// <summary>
/// A child of a VerletStaticRope that follows the rope after each step. Those returning true from
/// RemoveAfterBake are removed once the rope is baked and destroyed; those returning true from
/// DisableAfterBake are disabled once it is baked and kept.
/// </summary>
public interface IVerletDependant
{
	void UpdateVerlet(VerletStaticRope rope);
	bool RemoveAfterBake();
	bool DisableAfterBake();
}
