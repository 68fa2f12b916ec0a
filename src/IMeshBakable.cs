/// <summary>
/// An object whose meshes can be baked.
/// </summary>
public interface IMeshBakable
{
}
