using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Draws the blobs of every enabled bbFlare for the camera it sits on. Each blob is a quad placed
/// along the line from its flare's screen point through the screen centre (position 0 at the
/// flare, 1 at the centre, 2 mirrored across it), faded by the flare's occlusion for this layer.
/// Blobs sharing a material are drawn as one mesh by a child renderer.
/// </summary>
[RequireComponent(typeof(Camera))]
public class bbFlareLayer : MonoBehaviour {
	/// <summary>
	/// Distance in front of the camera at which the quads are drawn; sizes are in units there.
	/// </summary>
	public float depth = 1f;

	private Camera _camera;
	private Dictionary<Material, MeshFilter> _renderers = new Dictionary<Material, MeshFilter>();

	void Awake() {
		_camera = GetComponent<Camera>();
	}

	void LateUpdate() {
		if (_camera == null || bbFlare.flares == null) {
			return;
		}

		float halfHeight = depth * Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
		float halfWidth = halfHeight * _camera.aspect;

		foreach (var pair in bbFlare.flares) {
			if (pair.Key == null) {
				continue;
			}

			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<Color> colors = new List<Color>();
			List<int> triangles = new List<int>();

			foreach (var blob in pair.Value) {
				AddBlob(blob, halfWidth, halfHeight, vertices, uvs, colors, triangles);
			}

			Mesh mesh = GetMesh(pair.Key);
			mesh.Clear();
			mesh.vertices = vertices.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.colors = colors.ToArray();
			mesh.triangles = triangles.ToArray();
			mesh.RecalculateBounds();
		}
	}

	void AddBlob(bbFlare.FlareBlob blob, float halfWidth, float halfHeight, List<Vector3> vertices, List<Vector2> uvs, List<Color> colors, List<int> triangles) {
		bbFlare flare = blob.parent;
		if (!blob.enabled || flare == null || !flare.isActiveAndEnabled) {
			return;
		}

		Vector3 viewport = _camera.WorldToViewportPoint(flare.transform.position);
		// Flares behind the camera are not drawn and their occlusion is left as it was.
		if (viewport.z <= 0f) {
			return;
		}

		flare.Occlude(this, transform.position);
		float visibility = flare.Occlusion(this);
		if (visibility <= 0f) {
			return;
		}

		// Screen point from -1 to 1 on each axis, 0 at the centre; curves read its distance
		// from the centre, clamped to 1.
		Vector2 screen = new Vector2(viewport.x * 2f - 1f, viewport.y * 2f - 1f);
		float fromCentre = Mathf.Clamp01(screen.magnitude);
		Vector2 centre = screen * (1f - blob.position);

		float height = blob.size * flare.size * (blob.useSizeCurve && blob.sizeCurve != null ? blob.sizeCurve.Evaluate(fromCentre) : 1f);
		if (blob.useLossyScale) {
			height *= flare.transform.lossyScale.x;
		}
		float width = height * blob.aspect * (blob.useAspectCurve && blob.aspectCurve != null ? blob.aspectCurve.Evaluate(fromCentre) : 1f);

		float angle = blob.angle;
		if (blob.useRotation) {
			angle += (float)System.Math.Atan2(screen.y, screen.x) * Mathf.Rad2Deg;
		}
		Quaternion rotation = Quaternion.Euler(0f, 0f, angle);

		float brightness = blob.brightness * flare.brightness * visibility * (blob.useBrightnessCurve && blob.brightnessCurve != null ? blob.brightnessCurve.Evaluate(fromCentre) : 1f);
		Color color = (blob.useColor ? blob.color : Color.white) * flare.color * brightness;

		Vector3 middle = new Vector3(centre.x * halfWidth, centre.y * halfHeight, depth);
		int first = vertices.Count;

		for (int i = 0; i < 4; i++) {
			// Corners counter-clockwise from the bottom left.
			float u = (i == 1 || i == 2) ? 1f : 0f;
			float v = (i >= 2) ? 1f : 0f;
			vertices.Add(middle + rotation * new Vector3((u - 0.5f) * width, (v - 0.5f) * height, 0f));
			uvs.Add(new Vector2(u, v));
			colors.Add(color);
		}

		triangles.Add(first);
		triangles.Add(first + 2);
		triangles.Add(first + 1);
		triangles.Add(first);
		triangles.Add(first + 3);
		triangles.Add(first + 2);
	}

	/// <summary>
	/// The mesh of the child that draws this material, made on first use.
	/// </summary>
	Mesh GetMesh(Material material) {
		MeshFilter filter;
		if (!_renderers.TryGetValue(material, out filter) || filter == null) {
			GameObject child = new GameObject("Flare - " + material.name);
			child.layer = gameObject.layer;
			child.transform.parent = transform;
			child.transform.localPosition = Vector3.zero;
			child.transform.localRotation = Quaternion.identity;
			child.transform.localScale = Vector3.one;

			filter = child.AddComponent<MeshFilter>();
			filter.sharedMesh = new Mesh();
			filter.sharedMesh.MarkDynamic();
			child.AddComponent<MeshRenderer>().sharedMaterial = material;

			_renderers[material] = filter;
		}
		return filter.sharedMesh;
	}
}
