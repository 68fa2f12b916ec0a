/*
 * Draws a verlet rope or structure through a world-space LineRenderer by copying the simulated
 * point positions into the line. For ropes it also feeds the rope length into a shader vector
 * scaled by width and textureRatio.
 */
using UnityEngine;

public class VerletLineRenderer : MonoBehaviour, IVerletDependant, IVerletTracker {
	public LineRenderer lineRenderer;
	public float width = 0.3f;
	
	[InspectorNote("References", "Here be dragons")]
	public float textureRatio = 0.125f;
	[ReadOnly]
	public float length;

	private void Reset () {
		lineRenderer = GetComponent<LineRenderer>();
		if (lineRenderer == null) {
			lineRenderer = gameObject.AddComponent<LineRenderer>();
		}
	}
	
	private void OnEnable () {
		lineRenderer.useWorldSpace = true;
	}

	private void OnValidate () {
		if(lineRenderer == null) {
			lineRenderer = GetComponent<LineRenderer>();
		}

		if(lineRenderer == null) {
			lineRenderer = gameObject.AddComponent<LineRenderer>();
		}

		UpdateRenderer();
	}

	private void UpdateRenderer () {
		lineRenderer.SetWidth(width, width);

		MaterialPropertyBlock block = new MaterialPropertyBlock();
		lineRenderer.GetPropertyBlock(block);
		// The third component is the rope length in widths times textureRatio: length 10, width
		// 0.3 and ratio 0.125 give about 4.17.
		block.AddVector("TextureMatrix", new Vector4(
			0,
			0,
			(length / width) * textureRatio,
			1
		));
		lineRenderer.SetPropertyBlock(block);
	}

	public void UpdateVerlet (VerletStaticRope rope) {

		lineRenderer.SetVertexCount(rope.points.Count);
		length = rope.length;
		UpdateRenderer();

		for (int i = 0; i < rope.points.Count; i++) {
			lineRenderer.SetPosition(i, rope.points[i].pos);
		}
	}

	/// <summary>
	/// This overload leaves length and the property block untouched, so only the vertex count and
	/// positions change.
	/// </summary>
	public void UpdateVerlet (VerletStructure verlet) {
		lineRenderer.SetVertexCount(verlet.points.Count);
		for (int i = 0; i < verlet.points.Count; i++) {
			lineRenderer.SetPosition(i, verlet.points[i].pos);
		}
	}

	public bool RemoveAfterBake(){
		return false;
	}
	
	public bool DisableAfterBake(){
		return false;
	}
}
