// Stand-in for the engine's event system: selection, UI raycasts and the pointer events the host's click sends.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		public virtual bool IsActive()
		{
			return enabled && gameObject.activeInHierarchy;
		}
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface ISelectHandler : IEventSystemHandler
	{
		void OnSelect(BaseEventData eventData);
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public Vector2 position { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem s_Current;
		GameObject m_Selected;

		// The first event system enabled is the current one until it is disabled or destroyed.
		public static EventSystem current
		{
			get { return s_Current; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (s_Current == null)
			{
				s_Current = this;
			}
		}

		protected override void OnDisable()
		{
			if (s_Current == this)
			{
				s_Current = null;
			}
			base.OnDisable();
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			if (m_Selected == selected)
			{
				return;
			}
			m_Selected = selected;
			if (selected != null)
			{
				var data = new BaseEventData(this);
				Execute<ISelectHandler>(selected, h => h.OnSelect(data));
			}
		}

		// Every drawn graphic whose rect holds the screen point and whose raycast filters, on it and
		// its parents, accept the point. Canvases are taken as screen-space overlays (no camera).
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (Graphic g in FindObjectsOfType<Graphic>())
			{
				RectTransform rt = g.rectTransform;
				if (rt == null || !g.IsActive() || !Drawn(rt))
				{
					continue;
				}
				Vector2 local;
				if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, null, out local) || !rt.rect.Contains(local))
				{
					continue;
				}
				if (Accepts(rt, eventData.position))
				{
					raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
				}
			}
		}

		static bool Drawn(Transform t)
		{
			bool underCanvas = false;
			for (; t != null; t = t.parent)
			{
				Canvas c = t.GetComponent<Canvas>();
				if (c != null)
				{
					if (!c.enabled)
					{
						return false;
					}
					underCanvas = true;
				}
			}
			return underCanvas;
		}

		static bool Accepts(Transform t, Vector2 screenPoint)
		{
			for (; t != null; t = t.parent)
			{
				foreach (Component c in t.GetComponents<Component>())
				{
					ICanvasRaycastFilter filter = c as ICanvasRaycastFilter;
					if (filter != null && Live(c) && !filter.IsRaycastLocationValid(screenPoint, null))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// The host's click: a pointer press and click on the target, as a tap on it would send. Each
		/// event goes to the nearest object, the target or a parent, that has an active handler for it,
		/// and to every handler on that object. Pressing a different object clears the selection first;
		/// pressing a Selectable selects it. Returns false when nothing handled either event.
		/// </summary>
		public static bool Click(GameObject target)
		{
			if (target == null || !target.activeInHierarchy)
			{
				return false;
			}
			EventSystem system = current;
			var data = new PointerEventData(system);
			RectTransform rt = target.transform as RectTransform;
			if (rt != null)
			{
				data.position = RectTransformUtility.WorldToScreen(rt, rt.TransformPoint(rt.rect.center));
			}
			if (system != null && HandlerObject<ISelectHandler>(target) != system.m_Selected)
			{
				system.SetSelectedGameObject(null);
			}
			GameObject down = ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
			GameObject click = ExecuteHierarchy<IPointerClickHandler>(target, h => h.OnPointerClick(data));
			return down != null || click != null;
		}

		static bool Live(Component c)
		{
			Behaviour b = c as Behaviour;
			return c != null && c.gameObject.activeInHierarchy && (b == null || b.enabled);
		}

		static GameObject HandlerObject<T>(GameObject go) where T : class
		{
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				foreach (Component c in t.GetComponents<Component>())
				{
					if (c is T && Live(c))
					{
						return t.gameObject;
					}
				}
			}
			return null;
		}

		static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : class
		{
			GameObject handler = HandlerObject<T>(go);
			if (handler != null)
			{
				Execute(handler, call);
			}
			return handler;
		}

		static void Execute<T>(GameObject go, Action<T> call) where T : class
		{
			foreach (Component c in go.GetComponents<Component>())
			{
				T handler = c as T;
				if (handler != null && Live(c))
				{
					call(handler);
				}
			}
		}
	}
}
