/// <summary>
/// A behaviour on or under a LevelBlock that follows the block's meshes, told after each rebuild.
/// </summary>
public interface ILevelBlockLink
{
	void UpdateRenderMesh(LevelBlock levelBlock);
	void UpdateCollisionMesh(LevelBlock levelBlock);
}
