using UnityEngine;

/// <summary>
/// An enabled component beside DetailObjects that may change the combined detail mesh before it
/// is assigned.
/// </summary>
public interface IDetailMeshModifier
{
	void ModifyDetailMesh(Mesh mesh);
}
