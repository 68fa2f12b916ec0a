using UnityEngine;

/// <summary>
/// Post-processes a LevelBlock's meshes after each rebuild. Both steps do nothing unless a
/// subclass overrides them; transform is the block's.
/// </summary>
public class LevelBlockModifier : MonoBehaviour {
	public virtual void ApplyRenderer(Transform transform, Mesh mesh) {
	}

	public virtual void ApplyCollider(Transform transform, Mesh mesh) {
	}
}
