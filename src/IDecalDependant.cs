/// <summary>
/// A child of a decal that is told each time the decal mesh has been rebuilt.
/// </summary>
public interface IDecalDependant
{
	void OnDecalUpdated();
}
