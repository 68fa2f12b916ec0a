/// <summary>
/// A child of a VerletStructure that follows the structure after each step. Those returning true
/// from RemoveAfterBake are removed once the structure is baked.
/// </summary>
public interface IVerletTracker
{
	void UpdateVerlet(VerletStructure verlet);
	bool RemoveAfterBake();
}
