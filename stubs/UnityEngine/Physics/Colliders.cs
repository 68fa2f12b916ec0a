// Stand-in for the engine's colliders and physic material: shapes for bounds overlap and ray tests.
using System;

namespace UnityEngine
{
	public enum PhysicMaterialCombine { Average, Minimum, Multiply, Maximum }

	public class PhysicMaterial : Object
	{
		public float dynamicFriction { get; set; } = 0.6f;
		public PhysicMaterialCombine frictionCombine { get; set; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		// Hits only this collider, whatever its layer; a ray starting inside misses.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!Live()) return false;
			float t;
			Vector3 normal;
			if (!RayTest(ray.origin, ray.direction, 0f, out t, out normal) || t > maxDistance) return false;
			hitInfo = new RaycastHit(this, ray.GetPoint(t), normal, t);
			return true;
		}

		internal bool Live()
		{
			return this && enabled && gameObject.activeInHierarchy;
		}

		internal virtual bool GetWorldBounds(out Bounds bounds)
		{
			bounds = new Bounds(transform.position, Vector3.zero);
			return false;
		}

		// Entry distance along a unit direction of a sphere of the given radius swept from origin (0 = a ray).
		// Shapes without their own test use their world bounds grown by the radius.
		internal virtual bool RayTest(Vector3 origin, Vector3 dir, float radius, out float t, out Vector3 normal)
		{
			Bounds b;
			t = 0f;
			normal = Vector3.zero;
			if (!GetWorldBounds(out b)) return false;
			b.Expand(radius * 2f);
			return Slab(origin, dir, b.min, b.max, out t, out normal);
		}

		// World box of a local box under the transform's rotation and scale.
		internal Bounds BoxBounds(Vector3 center, Vector3 size)
		{
			Vector3 x = transform.TransformVector(new Vector3(size.x * 0.5f, 0f, 0f));
			Vector3 y = transform.TransformVector(new Vector3(0f, size.y * 0.5f, 0f));
			Vector3 z = transform.TransformVector(new Vector3(0f, 0f, size.z * 0.5f));
			Vector3 ext = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
			return new Bounds(transform.TransformPoint(center), ext * 2f);
		}

		// Slab test of a ray against a box; misses when the ray starts inside. The normal is the entry face's.
		internal static bool Slab(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, out float t, out Vector3 normal)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			t = 0f;
			normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < lo[i] || o[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2)
				{
					float s = t1;
					t1 = t2;
					t2 = s;
				}
				if (t1 > tmin)
				{
					tmin = t1;
					axis = i;
				}
				tmax = Math.Min(tmax, t2);
			}
			if (axis < 0 || tmin < 0f || tmin > tmax) return false;
			t = tmin;
			normal[axis] = d[axis] > 0f ? -1f : 1f;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override bool GetWorldBounds(out Bounds bounds)
		{
			bounds = BoxBounds(center, size);
			return true;
		}

		// Exact test against the oriented box, done in the collider's local space.
		internal override bool RayTest(Vector3 origin, Vector3 dir, float radius, out float t, out Vector3 normal)
		{
			if (radius > 0f) return base.RayTest(origin, dir, radius, out t, out normal);
			Vector3 o = transform.InverseTransformPoint(origin), d = transform.InverseTransformVector(dir);
			Vector3 half = size * 0.5f;
			if (!Slab(o, d, center - half, center + half, out t, out normal)) return false;
			normal = transform.TransformVector(normal).normalized;
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		float WorldRadius()
		{
			Vector3 s = transform.lossyScale;
			return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
		}

		internal override bool GetWorldBounds(out Bounds bounds)
		{
			bounds = new Bounds(transform.TransformPoint(center), Vector3.one * (WorldRadius() * 2f));
			return true;
		}

		internal override bool RayTest(Vector3 origin, Vector3 dir, float radius, out float t, out Vector3 normal)
		{
			Vector3 c = transform.TransformPoint(center);
			float r = WorldRadius() + radius;
			Vector3 m = origin - c;
			float b = Vector3.Dot(m, dir), k = Vector3.Dot(m, m) - r * r;
			float disc = b * b - k;
			t = 0f;
			normal = Vector3.zero;
			if (k < 0f || b > 0f || disc < 0f) return false;
			t = -b - (float)Math.Sqrt(disc);
			normal = (origin + dir * t - c).normalized;
			return true;
		}
	}

	// Upright (local y) capsule; tested by its bounds.
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;

		internal override bool GetWorldBounds(out Bounds bounds)
		{
			bounds = BoxBounds(center, new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f));
			return true;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		Vector3[] WorldVertices()
		{
			Vector3[] v = sharedMesh.vertices;
			Matrix4x4 m = transform.localToWorldMatrix;
			for (int i = 0; i < v.Length; i++) v[i] = m.MultiplyPoint3x4(v[i]);
			return v;
		}

		internal override bool GetWorldBounds(out Bounds bounds)
		{
			bounds = new Bounds(transform.position, Vector3.zero);
			if (sharedMesh == null) return false;
			Vector3[] v = WorldVertices();
			if (v.Length == 0) return false;
			bounds = new Bounds(v[0], Vector3.zero);
			for (int i = 1; i < v.Length; i++) bounds.Encapsulate(v[i]);
			return true;
		}

		// Front faces only (clockwise winding seen from the front). A swept sphere is taken as a ray
		// against each face pushed out along its normal by the radius.
		internal override bool RayTest(Vector3 origin, Vector3 dir, float radius, out float t, out Vector3 normal)
		{
			t = float.PositiveInfinity;
			normal = Vector3.zero;
			if (sharedMesh == null) return false;
			Vector3[] v = WorldVertices();
			int[] tri = sharedMesh.triangles;
			for (int i = 0; i + 2 < tri.Length; i += 3)
			{
				Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a;
				Vector3 n = Vector3.Cross(e1, e2).normalized;
				if (Vector3.Dot(n, dir) >= 0f || n == Vector3.zero) continue;
				a += n * radius;
				Vector3 p = Vector3.Cross(dir, e2);
				float det = Vector3.Dot(e1, p);
				if (Math.Abs(det) < 1e-12f) continue;
				Vector3 s = origin - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0f || u > 1f) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(dir, q) / det;
				if (w < 0f || u + w > 1f) continue;
				float d = Vector3.Dot(e2, q) / det;
				if (d >= 0f && d < t)
				{
					t = d;
					normal = n;
				}
			}
			return !float.IsPositiveInfinity(t);
		}
	}
}
