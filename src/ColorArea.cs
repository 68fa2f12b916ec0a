/*
 * Paints per-vertex color channels from polygon regions laid out in this object's local space.
 * ApplyRenderer takes another object's transform and mesh and runs every enabled region in list
 * order. For each vertex it turns the distance to the polygon edge into a 0..1 value and blends
 * that into one channel, so later regions act on earlier results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ColorArea : LevelBlockModifier {
	[Serializable]
	public class Region {
		public bool enabled = true;
		public float falloff = 1;

		public RegionOperation regionOperation;
		[Range(0, 1)] public float regionPower;

		[Range(-1, 1)] public float bias;
		public bool inside;

		public AreaChannel channel;
		public List<Vector3> points;
	}
	public List<Region> regions;
	public List<LevelBlock> blocks;

	/// <summary>
	/// Each listed block gets this modifier registered once, then the list is emptied.
	/// </summary>
	private void OnValidate() {
		blocks.RemoveAll(b => b == null);

		foreach (var block in blocks) {
			if(block.modifiers == null) block.modifiers = new List<LevelBlockModifier>();
			if(!block.modifiers.Contains(this)) block.modifiers.Add(this);
		}

		blocks.Clear();
	}

	public override void ApplyRenderer(Transform transform, Mesh mesh) {
		var vertices = mesh.vertices;
		var colors = mesh.colors;

		if (colors.Length != vertices.Length) {
			colors = new Color[vertices.Length];
		}

		foreach (var region in regions) {
			if (!region.enabled) continue;

			for (var i = 0; i < vertices.Length; i++) {
				var color = PointColor(transform.TransformPoint(vertices[i]), region);
				// The enum value plus one indexes the Color, so a value of 0 selects green.
				var channel = colors[i][(int)region.channel + 1];

				switch (region.regionOperation) {
					case RegionOperation.Replace:
						channel = bbMath.Lerp(channel, color, region.regionPower);
						break;
					case RegionOperation.Add:
						channel = channel + color * region.regionPower;
						break;
					case RegionOperation.Subtract:
						channel = channel - color * region.regionPower;
						break;
					case RegionOperation.Multiply:
						// With Multiply, color 0 leaves the channel unchanged; channel 0.8, power
						// 0.5 and color 1 give 0.4.
						channel = channel * bbMath.Lerp(1, region.regionPower, color);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				colors[i][(int)region.channel + 1] = Mathf.Clamp01(channel);
			}
		}
		mesh.colors = colors;
	}

	private float DistanceFromPolygon(Vector3 localPoint, Region region) {
		var lastIndex = region.points.Count;
		var distance = Mathf.Infinity;

		var scale = new Vector3(1, 1, 0);

		// Edges lie in the XY plane with z dropped, and the last point wraps to the first, which
		// closes the polygon.
		for (var j = 0; j < region.points.Count; j++) {
			distance = Mathf.Min(distance,
				bbGeometryUtility.SqrDistanceLineSegmentPoint(
					Vector3.Scale(region.points[j], scale),
					Vector3.Scale(region.points[(j + 1) % lastIndex], scale),
					Vector3.Scale(localPoint, scale)));
		}
		return Mathf.Sqrt(distance);
	}

	/// <summary>
	/// Determines the color at a given point for a given area
	/// </summary>
	/// <param name="worldPoint">Point in world space</param>
	/// <param name="region">Area in which to determine the color at a given point</param>
	/// <returns>Gradient position from world point within the given area</returns>
    public float PointColor(Vector3 worldPoint, Region region) {
		var localPoint = transform.InverseTransformPoint(worldPoint);
		var inPolygon = bbGeometryUtility.PointInPolygon(region.points.ToArray(), localPoint);

		//distance from the side of polygon
		float distance = DistanceFromPolygon(localPoint, region);

		// The sign flips twice: by default, outside points are positive and inside points
		// negative, and the inside flag reverses that.
		if (region.inside) distance = -distance;
		if (inPolygon) distance = -distance;

		// The ramp starts between 0 and one falloff from the edge, set by bias, and spans one
		// falloff. With falloff 1 and bias 0, distance 0.5 maps to 0, 1 maps to 0.5, and 1.5 or
		// more maps to 1.
		distance = Mathf.Clamp01(
			(
				distance - region.falloff * 
				(region.bias * 0.5f + 0.5f)
			) / region.falloff
		);
		
		return distance;
	}
}
