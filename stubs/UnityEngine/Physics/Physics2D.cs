// Stand-in for the engine's 2D physics: bodies move by velocity and gravity; overlapping 2D colliders send OnTrigger*2D.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		const float angularDrag = 0.05f;

		public Vector2 velocity { get; set; }
		// Degrees per second about z.
		public float angularVelocity { get; set; }

		internal void Step(float dt)
		{
			velocity += new Vector2(0f, -9.81f) * dt;
			angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
			transform.position += (Vector3)(velocity * dt);
			if (angularVelocity != 0f) transform.rotation = Quaternion.AngleAxis(angularVelocity * dt, Vector3.forward) * transform.rotation;
		}
	}

	// Every 2D collider is taken as a unit box scaled by its transform, and every overlap as a trigger contact.
	public class Collider2D : Behaviour
	{
		internal bool Live()
		{
			return this && enabled && gameObject.activeInHierarchy;
		}

		internal Rect WorldRect()
		{
			Vector3 p = transform.position, s = transform.lossyScale;
			float w = Math.Abs(s.x), h = Math.Abs(s.y);
			return new Rect(p.x - w * 0.5f, p.y - h * 0.5f, w, h);
		}
	}

	public class BoxCollider2D : Collider2D
	{
	}

	static class Contacts2D
	{
		static List<(Collider2D, Collider2D)> touching = new List<(Collider2D, Collider2D)>();

		internal static void Reset() { touching.Clear(); }

		internal static void Step(float dt)
		{
			foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>()) body.Step(dt);
			var colliders = new List<Collider2D>();
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (c.Live()) colliders.Add(c);
			}
			var now = new List<(Collider2D, Collider2D)>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider2D a = colliders[i], b = colliders[j];
					Rigidbody2D ra = a.GetComponentInParent<Rigidbody2D>(), rb = b.GetComponentInParent<Rigidbody2D>();
					if ((ra == null && rb == null) || (ra != null && ra == rb) || !a.WorldRect().Overlaps(b.WorldRect())) continue;
					now.Add(Order(a, b));
				}
			}
			// As in 3D, a pair ended by destroying, deactivating or disabling a side gets no exit message.
			foreach (var pair in touching)
			{
				if (!now.Contains(pair) && pair.Item1.Live() && pair.Item2.Live()) Send(pair, "OnTriggerExit2D");
			}
			foreach (var pair in now) Send(pair, touching.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
			touching = now;
		}

		static (Collider2D, Collider2D) Order(Collider2D a, Collider2D b)
		{
			return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
		}

		static void Send((Collider2D, Collider2D) pair, string message)
		{
			Send(pair.Item1, message, pair.Item2);
			Send(pair.Item2, message, pair.Item1);
		}

		static void Send(Collider2D self, string message, Collider2D other)
		{
			if (!self) return;
			GameObject go = self.gameObject;
			Rigidbody2D body = self.GetComponentInParent<Rigidbody2D>();
			go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			if (body != null && body.gameObject != go && body.gameObject) body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}
	}
}
