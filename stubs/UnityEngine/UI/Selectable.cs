// Stand-in for the engine's UI controls: Button, Slider, InputField, ScrollRect and their kin.
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// Pressing an interactable control selects it.
	public class Selectable : UIBehaviour, IPointerDownHandler
	{
		bool m_Interactable = true;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (IsActive() && m_Interactable && EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		// Kept outside the instance's fields, so a copy made by Instantiate starts without listeners.
		static readonly ConditionalWeakTable<Button, ButtonClickedEvent> s_OnClick = new ConditionalWeakTable<Button, ButtonClickedEvent>();

		public ButtonClickedEvent onClick
		{
			get { return s_OnClick.GetValue(this, b => new ButtonClickedEvent()); }
			set { s_OnClick.AddOrUpdate(this, value); }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && interactable)
			{
				onClick.Invoke();
			}
		}
	}

	// The value stays within [minValue, maxValue]; onValueChanged fires whenever it changes.
	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		float m_MinValue;
		float m_MaxValue = 1f;
		float m_Value;
		static readonly ConditionalWeakTable<Slider, SliderEvent> s_OnValueChanged = new ConditionalWeakTable<Slider, SliderEvent>();

		public float minValue
		{
			get { return m_MinValue; }
			set { m_MinValue = value; Set(m_Value); }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; Set(m_Value); }
		}

		public float value
		{
			get { return m_Value; }
			set { Set(value); }
		}

		public SliderEvent onValueChanged
		{
			get { return s_OnValueChanged.GetValue(this, s => new SliderEvent()); }
			set { s_OnValueChanged.AddOrUpdate(this, value); }
		}

		void Set(float input)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (v == m_Value)
			{
				return;
			}
			m_Value = v;
			onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable
	{
	}

	// The input field makes its caret child, named after it plus " Input Caret", when enabled.
	public class InputField : Selectable
	{
		string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			string caretName = name + " Input Caret";
			if (transform.Find(caretName) == null)
			{
				var caret = new GameObject(caretName, typeof(RectTransform));
				caret.hideFlags = HideFlags.DontSave;
				caret.transform.SetParent(transform, false);
			}
		}
	}

	// The scroll position is read from and written to the content's placement within this rect:
	// 0 shows the content's left/bottom edge, 1 its right/top edge. Without content it is kept as given.
	public class ScrollRect : UIBehaviour
	{
		RectTransform m_Content;
		Vector2 m_Position;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public Vector2 normalizedPosition
		{
			get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
			set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
		}

		public float verticalNormalizedPosition
		{
			get { return GetNormalized(1); }
			set { SetNormalized(value, 1); }
		}

		// Bounds are measured whenever the position is read, so there is nothing left to update here.
		public void Rebuild(CanvasUpdate executing)
		{
		}

		bool Measure(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
		{
			RectTransform view = transform as RectTransform;
			viewMin = viewSize = contentMin = contentSize = 0f;
			if (m_Content == null || view == null)
			{
				return false;
			}
			Rect vr = view.rect;
			Rect cr = m_Content.rect;
			float lo = float.MaxValue, hi = float.MinValue;
			Vector2[] corners = { cr.min, new Vector2(cr.xMin, cr.yMax), cr.max, new Vector2(cr.xMax, cr.yMin) };
			foreach (Vector2 corner in corners)
			{
				float p = view.InverseTransformPoint(m_Content.TransformPoint(corner))[axis];
				lo = Mathf.Min(lo, p);
				hi = Mathf.Max(hi, p);
			}
			viewMin = vr.min[axis];
			viewSize = vr.size[axis];
			contentMin = lo;
			contentSize = hi - lo;
			return true;
		}

		float GetNormalized(int axis)
		{
			float viewMin, viewSize, contentMin, contentSize;
			if (!Measure(axis, out viewMin, out viewSize, out contentMin, out contentSize))
			{
				return m_Position[axis];
			}
			if (contentSize <= viewSize)
			{
				return viewMin > contentMin ? 1f : 0f;
			}
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		void SetNormalized(float value, int axis)
		{
			m_Position[axis] = value;
			float viewMin, viewSize, contentMin, contentSize;
			if (!Measure(axis, out viewMin, out viewSize, out contentMin, out contentSize))
			{
				return;
			}
			float shift = viewMin - value * (contentSize - viewSize) - contentMin;
			Transform view = transform;
			Vector3 step = Vector3.zero;
			step[axis] = shift;
			Vector3 from = view.TransformPoint(Vector3.zero);
			Vector3 to = view.TransformPoint(step);
			Transform space = m_Content.parent;
			if (space != null)
			{
				from = space.InverseTransformPoint(from);
				to = space.InverseTransformPoint(to);
			}
			m_Content.localPosition += to - from;
		}
	}

	public class GridLayoutGroup : UIBehaviour
	{
	}
}
