// Stand-in for the engine's RectTransform: anchors, pivot and size laid out in the parent's rect.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);

		public Vector2 anchorMin
		{
			get { return m_AnchorMin; }
			set { if (m_AnchorMin != value) Change(() => m_AnchorMin = value); }
		}

		public Vector2 anchorMax
		{
			get { return m_AnchorMax; }
			set { if (m_AnchorMax != value) Change(() => m_AnchorMax = value); }
		}

		public Vector2 pivot
		{
			get { return m_Pivot; }
			set { if (m_Pivot != value) Change(() => m_Pivot = value); }
		}

		public Vector2 sizeDelta
		{
			get { return m_SizeDelta; }
			set { if (m_SizeDelta != value) Change(() => m_SizeDelta = value); }
		}

		// The rect in this transform's own space: the parent's rect between the anchors, plus sizeDelta,
		// placed around the pivot. A root canvas covers the screen.
		public Rect rect
		{
			get
			{
				Vector2 size;
				if (!(parent is RectTransform) && GetComponent<Canvas>() != null)
				{
					size = new Vector2(Screen.width, Screen.height);
				}
				else
				{
					size = Vector2.Scale(ParentRect().size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
				}
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		Rect ParentRect()
		{
			RectTransform p = parent as RectTransform;
			return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
		}

		// Where the pivot sits in the parent's space when the anchored position is zero.
		Vector2 AnchorReference()
		{
			Rect p = ParentRect();
			Vector2 lo = p.min + Vector2.Scale(p.size, m_AnchorMin);
			Vector2 hi = p.min + Vector2.Scale(p.size, m_AnchorMax);
			return lo + Vector2.Scale(hi - lo, m_Pivot);
		}

		// The pivot's offset from the anchor reference point, kept in the local position.
		public Vector2 anchoredPosition
		{
			get { return (Vector2)localPosition - AnchorReference(); }
			set { Place(value); }
		}

		void Place(Vector2 anchoredPosition)
		{
			Vector2 p = AnchorReference() + anchoredPosition;
			localPosition = new Vector3(p.x, p.y, localPosition.z);
		}

		// A layout change keeps the anchored position of this transform and of every rect below it, so
		// their local positions follow the new rects, and their graphics are redrawn.
		void Change(System.Action apply)
		{
			var keep = new List<KeyValuePair<RectTransform, Vector2>>();
			Collect(this, keep);
			apply();
			foreach (var k in keep)
			{
				k.Key.Place(k.Value);
				foreach (Graphic g in k.Key.GetComponents<Graphic>())
				{
					g.SetVerticesDirty();
				}
			}
		}

		static void Collect(RectTransform r, List<KeyValuePair<RectTransform, Vector2>> keep)
		{
			keep.Add(new KeyValuePair<RectTransform, Vector2>(r, r.anchoredPosition));
			for (int i = 0; i < r.childCount; i++)
			{
				RectTransform c = r.GetChild(i) as RectTransform;
				if (c != null)
				{
					Collect(c, keep);
				}
			}
		}
	}

	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			if (cam == null)
			{
				localPoint = rect.InverseTransformPoint(ScreenToWorld(rect, screenPoint));
				return true;
			}
			Ray ray = cam.ScreenPointToRay(screenPoint);
			Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
			float enter;
			if (!plane.Raycast(ray, out enter))
			{
				localPoint = Vector2.zero;
				return false;
			}
			localPoint = rect.InverseTransformPoint(ray.GetPoint(enter));
			return true;
		}

		// Overlay canvases: screen pixels map onto the outermost canvas's rect, (0,0) at its lower left.
		static RectTransform RootCanvas(Transform t)
		{
			RectTransform root = null;
			for (; t != null; t = t.parent)
			{
				RectTransform r = t as RectTransform;
				if (r != null && r.GetComponent<Canvas>() != null)
				{
					root = r;
				}
			}
			return root;
		}

		internal static Vector3 ScreenToWorld(Transform t, Vector2 screenPoint)
		{
			RectTransform root = RootCanvas(t);
			if (root == null)
			{
				return screenPoint;
			}
			return root.TransformPoint(screenPoint + root.rect.min);
		}

		internal static Vector2 WorldToScreen(Transform t, Vector3 world)
		{
			RectTransform root = RootCanvas(t);
			if (root == null)
			{
				return world;
			}
			return (Vector2)root.InverseTransformPoint(world) - root.rect.min;
		}
	}
}
