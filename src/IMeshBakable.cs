/// <summary>
/// An object whose meshes can be baked: OnBake hands out the meshes to bake (null for none),
/// OnBaked gives back the baked ones in the same order, and OnRelease returns to live meshes.
/// </summary>
public interface IMeshBakable
{
	BBMeshBakeHandle[] OnBake();
	void OnBaked(BBMeshBakeHandle[] bakedMeshes);
	void OnRelease();
}
