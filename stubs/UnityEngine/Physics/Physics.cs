// Stand-in for the engine's Physics: gravity, ray/sphere queries, and the fixed step that moves bodies and sends contact messages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2);
		const int AllLayers = -1;
		static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);

		public static Vector3 gravity { get; set; } = defaultGravity;
		/// <summary>
		/// The only use of this value is as the default for each new body's solverIterationCount,
		/// because no solver runs in this stub.
		/// </summary>
		public static int solverIterationCount { get; set; } = 6;

		// Pairs of instance ids (lower first) that do not touch.
		static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
		static List<Contact> touching = new List<Contact>();

#pragma warning disable CA2255 // the engine's loop is reached only through this hook
		[ModuleInitializer]
		internal static void Hook()
		{
			Engine.FixedStep += Step;
			Engine.Resetting += Reset;
		}

		static void Reset()
		{
			gravity = defaultGravity;
			solverIterationCount = 6;
			ignored.Clear();
			touching.Clear();
			Contacts2D.Reset();
		}

		static (int, int) Key(Object a, Object b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x, y) : (y, x);
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
			if (collider1 == null || collider2 == null) return;
			if (ignore) ignored.Add(Key(collider1, collider2));
			else ignored.Remove(Key(collider1, collider2));
		}

		// --- queries ---

		static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			if (direction == Vector3.zero) return hits;
			Vector3 dir = direction.normalized;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (!c.Live() || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				float t;
				Vector3 normal;
				if (!c.RayTest(origin, dir, radius, out t, out normal) || t > maxDistance) continue;
				hits.Add(new RaycastHit(c, origin + dir * t - normal * radius, normal, t));
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
		{
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return First(Cast(origin, 0f, direction, maxDistance, layerMask), out hitInfo);
		}
		public static bool Raycast(Ray ray, float maxDistance) { return Raycast(ray, maxDistance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, float maxDistance, int layerMask)
		{
			return Cast(ray.origin, 0f, ray.direction, maxDistance, layerMask).Count > 0;
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return First(Cast(ray.origin, 0f, ray.direction, maxDistance, layerMask), out hitInfo);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			return Cast(origin, 0f, direction, maxDistance, layerMask).ToArray();
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
		{
			return Cast(start, 0f, end - start, (end - start).magnitude, layerMask).Count > 0;
		}

		// A sphere that already overlaps a collider at the origin does not hit it.
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return First(Cast(origin, radius, direction, maxDistance, layerMask), out hitInfo);
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
		{
			return Cast(origin, radius, direction, maxDistance, layerMask).ToArray();
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, AllLayers); }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			var list = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				Bounds b;
				if (!c.Live() || (layerMask & (1 << c.gameObject.layer)) == 0 || !c.GetWorldBounds(out b)) continue;
				// Each collider is tested by its axis-aligned world bounds, so points near a
				// shape's corners or outside its real surface can count. Unity tests the actual
				// collider shapes.
				if ((b.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) list.Add(c);
			}
			return list.ToArray();
		}

		// --- the fixed step ---

		class Contact
		{
			public Collider a, b;
			public bool trigger;
			public Vector3 point, normal; // normal points from b towards a
		}

		static void Step()
		{
			float dt = Time.fixedDeltaTime;
			// Two-dimensional bodies and triggers are stepped from this same hook. In Unity, 2D
			// physics runs separately from the 3D Physics class.
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) body.Step(dt);
			Contacts2D.Step(dt);

			var colliders = new List<Collider>();
			var boxes = new List<Bounds>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				Bounds b;
				Rigidbody body = c.attachedRigidbody;
				if (!c.Live() || (body != null && !body.detectCollisions) || !c.GetWorldBounds(out b)) continue;
				colliders.Add(c);
				boxes.Add(b);
			}
			// Sweep along x: only pairs whose x ranges overlap are tested further.
			var order = new List<int>();
			for (int i = 0; i < colliders.Count; i++) order.Add(i);
			order.Sort((i, j) => boxes[i].min.x != boxes[j].min.x ? boxes[i].min.x.CompareTo(boxes[j].min.x) : i.CompareTo(j));
			var now = new List<Contact>();
			for (int p = 0; p < order.Count; p++)
			{
				int i = order[p];
				for (int q = p + 1; q < order.Count && boxes[order[q]].min.x <= boxes[i].max.x; q++)
				{
					int j = order[q];
					if (!boxes[i].Intersects(boxes[j])) continue;
					// This stub finds contacts only from overlapping world bounds and gives one
					// contact point at the centre of the overlap. Nothing pushes bodies apart, so
					// colliding bodies pass through each other, whereas Unity resolves the contact
					// and can report several points.
					Contact c = MakeContact(colliders[i], colliders[j], boxes[i], boxes[j]);
					if (c != null) now.Add(c);
				}
			}

			var byKey = new Dictionary<(int, int), Contact>();
			foreach (Contact c in now) byKey[Key(c.a, c.b)] = c;
			var gone = new List<Contact>();
			var stays = new HashSet<Contact>();
			// A pair that ends because a side was destroyed, deactivated or disabled gets no exit message.
			foreach (Contact c in touching)
			{
				Contact next;
				if (byKey.TryGetValue(Key(c.a, c.b), out next) && next.trigger == c.trigger) stays.Add(next);
				else if (c.a.Live() && c.b.Live()) gone.Add(c);
			}
			foreach (Contact c in gone) Dispatch(c, "Exit");
			foreach (Contact c in now) Dispatch(c, stays.Contains(c) ? "Stay" : "Enter");
			touching = now;
		}

		static Contact MakeContact(Collider a, Collider b, Bounds ba, Bounds bb)
		{
			Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
			if (ra == null && rb == null) return null;
			if (ra != null && ra == rb) return null;
			if (ignored.Contains(Key(a, b))) return null;
			bool trigger = a.isTrigger || b.isTrigger;
			// Collisions need a body that moves by physics on at least one side.
			if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) return null;
			Vector3 lo = Vector3.Max(ba.min, bb.min), hi = Vector3.Min(ba.max, bb.max);
			// The normal lies along the axis of least overlap, from b's centre towards a's.
			int axis = 0;
			for (int k = 1; k < 3; k++)
			{
				if (hi[k] - lo[k] < hi[axis] - lo[axis]) axis = k;
			}
			Vector3 normal = Vector3.zero;
			normal[axis] = ba.center[axis] >= bb.center[axis] ? 1f : -1f;
			return new Contact { a = a, b = b, trigger = trigger, point = (lo + hi) * 0.5f, normal = normal };
		}

		static void Dispatch(Contact c, string phase)
		{
			if (c.trigger)
			{
				Send(c.a, "OnTrigger" + phase, c.b);
				Send(c.b, "OnTrigger" + phase, c.a);
				return;
			}
			Vector3 va = Velocity(c.a), vb = Velocity(c.b);
			Send(c.a, "OnCollision" + phase, new Collision(c.b, new[] { new ContactPoint(c.point, c.normal, c.a, c.b) }, vb - va));
			Send(c.b, "OnCollision" + phase, new Collision(c.a, new[] { new ContactPoint(c.point, -c.normal, c.b, c.a) }, va - vb));
		}

		static Vector3 Velocity(Collider c)
		{
			Rigidbody body = c ? c.attachedRigidbody : null;
			return body != null ? body.velocity : Vector3.zero;
		}

		// To the collider's object, and to its body's object when that is another one.
		static void Send(Collider self, string message, object arg)
		{
			if (!self) return;
			GameObject go = self.gameObject;
			Rigidbody body = self.attachedRigidbody;
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if (body != null && body.gameObject != go && body.gameObject) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}
