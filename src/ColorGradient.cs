/*
 * Blends a linear gradient between two points into one vertex color channel of a mesh, for each
 * enabled gradient in list order. ApplyRenderer passes mesh vertices untransformed, so point1 and
 * point2 are read in the mesh's own space, while the gizmos draw them in this object's local
 * space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ColorGradient : LevelBlockModifier {
	[Serializable]
	public class Gradient {
		public bool enabled = true;

		public RegionOperation regionOperation;
		[Range(0, 1)] public float regionPower;

		public AreaChannel channel;

		public Vector3 point1;
		public Vector3 point2;

		/// <summary>
		/// Returns 0 at or behind point1 and 1 at or beyond point2, measured along the direction
		/// point1 to point2. Example: points 0 and 10 apart, point 4 along gives 0.4. Equal points
		/// give 0.
		/// </summary>
		public float Position(Vector3 localPoint) {
			var length = (point2 - point1).magnitude;
			if (length <= 0f) return 0f;
			// The normal is the unit direction from point1 to point2, so the signed plane distance
			// is the projection along that axis.
			var plane1 = new Plane((point2 - point1) / length, point1);
			var distToPoint = plane1.GetDistanceToPoint(localPoint);
			return Mathf.Clamp01(distToPoint / length);
		}
	}
	public List<Gradient> gradients;

	private void OnValidate() {
		
	}

	private void OnDrawGizmos() {
		Gizmos.matrix = transform.localToWorldMatrix;

		// Each endpoint is drawn as a unit wire cube through this object's local-to-world matrix.
		for (var i = 0; i < gradients.Count; i++) {
			Gizmos.DrawWireCube(gradients[i].point1, Vector3.one);
			Gizmos.DrawWireCube(gradients[i].point2, Vector3.one);
		}
	}

	public override void ApplyRenderer(Transform transform, Mesh mesh) {
		var vertices = mesh.vertices;
		var colors = mesh.colors;

		foreach (var gradient in gradients) {
			if (!gradient.enabled) continue;

			for (var i = 0; i < vertices.Length; i++) {
				var color = PointColor(vertices[i], gradient);
				// Channel indexing and operations match ColorArea: the enum value plus one selects
				// the Color component, and the result is clamped to 0..1 before it is written
				// back.
				var channel = colors[i][(int)gradient.channel + 1];

				switch (gradient.regionOperation) {
					case RegionOperation.Replace:
						channel = bbMath.Lerp(channel, color, gradient.regionPower);
						break;
					case RegionOperation.Add:
						channel = channel + color * gradient.regionPower;
						break;
					case RegionOperation.Subtract:
						channel = channel - color * gradient.regionPower;
						break;
					case RegionOperation.Multiply:
						channel = channel * bbMath.Lerp(1, gradient.regionPower, color);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				colors[i][(int)gradient.channel + 1] = Mathf.Clamp01(channel);
			}
		}
		mesh.colors = colors;
	}

	public float PointColor(Vector3 localPoint, Gradient gradient) {
		// Draws the gradient axis in world space for five seconds, once per vertex per gradient.
		Debug.DrawLine(transform.TransformPoint(gradient.point1), transform.TransformPoint(gradient.point2), Color.red, 5);
		return gradient.Position(localPoint);
	}
}
