// Stand-in for the engine's UI graphics: colour, vertices rebuilt at the end of a frame when dirty, and the vertex effects.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		static readonly HashSet<Graphic> s_Dirty = new HashSet<Graphic>();

		static Graphic()
		{
			Engine.EndFrame += RebuildDirty;
			Engine.Resetting += s_Dirty.Clear;
		}

		Color m_Color = Color.white;

		// The last vertices built: OnFillVBO's, then changed by the vertex effects on this object.
		internal List<UIVertex> vertices = new List<UIVertex>();

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; SetVerticesDirty(); }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public virtual void SetVerticesDirty()
		{
			s_Dirty.Add(this);
		}

		/// <summary>
		/// In this stub SetAllDirty only marks the vertices dirty; the engine's Graphic also marks
		/// its layout and material dirty.
		/// </summary>
		public virtual void SetAllDirty()
		{
			SetVerticesDirty();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetAllDirty();
		}

		// One quad over the rect, uv running 0..1.
		protected virtual void OnFillVBO(List<UIVertex> vbo)
		{
			Rect r = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
			UIVertex v = UIVertex.simpleVert;
			v.color = color;
			v.position = new Vector3(r.xMin, r.yMin);
			v.uv0 = new Vector2(0f, 0f);
			vbo.Add(v);
			v.position = new Vector3(r.xMin, r.yMax);
			v.uv0 = new Vector2(0f, 1f);
			vbo.Add(v);
			v.position = new Vector3(r.xMax, r.yMax);
			v.uv0 = new Vector2(1f, 1f);
			vbo.Add(v);
			v.position = new Vector3(r.xMax, r.yMin);
			v.uv0 = new Vector2(1f, 0f);
			vbo.Add(v);
		}

		static void RebuildDirty()
		{
			if (s_Dirty.Count == 0)
			{
				return;
			}
			var list = new List<Graphic>(s_Dirty);
			s_Dirty.Clear();
			foreach (Graphic g in list)
			{
				if (g != null && g.IsActive())
				{
					g.Rebuild();
				}
			}
		}

		void Rebuild()
		{
			var vbo = new List<UIVertex>();
			OnFillVBO(vbo);
			foreach (BaseVertexEffect effect in GetComponents<BaseVertexEffect>())
			{
				effect.ModifyVertices(vbo);
			}
			vertices = vbo;
		}
	}

	public class Image : Graphic
	{
		Sprite m_Sprite;
		float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; SetAllDirty(); }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); }
		}
	}

	public class RawImage : Graphic
	{
		Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set { m_Texture = value; SetAllDirty(); }
		}

		/// <summary>
		/// This gives null when no texture is set, whereas the engine's RawImage falls back to its
		/// default white texture.
		/// </summary>
		public Texture mainTexture
		{
			get { return m_Texture; }
		}
	}

	public class Text : Graphic
	{
		string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; SetVerticesDirty(); }
		}

		// Glyphs are not laid out: there is no font rasteriser, so text keeps no vertices.
		protected override void OnFillVBO(List<UIVertex> vbo)
		{
		}
	}

	public abstract class BaseVertexEffect : UIBehaviour
	{
		protected Graphic graphic
		{
			get { return GetComponent<Graphic>(); }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (graphic != null)
			{
				graphic.SetVerticesDirty();
			}
		}

		protected override void OnDisable()
		{
			if (graphic != null)
			{
				graphic.SetVerticesDirty();
			}
			base.OnDisable();
		}

		public abstract void ModifyVertices(List<UIVertex> verts);
	}

	// Puts an offset, shadow-coloured copy of the vertices before them, so it is drawn underneath.
	public class Shadow : BaseVertexEffect
	{
		Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		Vector2 m_EffectDistance = new Vector2(1f, -1f);

		public Vector2 effectDistance
		{
			get { return m_EffectDistance; }
			set
			{
				m_EffectDistance = value;
				if (graphic != null)
				{
					graphic.SetVerticesDirty();
				}
			}
		}

		public override void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
			{
				return;
			}
			var shadow = new List<UIVertex>(verts.Count);
			foreach (UIVertex vert in verts)
			{
				UIVertex v = vert;
				v.position.x += m_EffectDistance.x;
				v.position.y += m_EffectDistance.y;
				Color c = m_EffectColor;
				c.a *= ((Color)vert.color).a;
				v.color = c;
				shadow.Add(v);
			}
			verts.InsertRange(0, shadow);
		}
	}
}
