// Stand-in for the engine's materials and shaders: plain holders of the values set on them; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Vector4> s_GlobalVectors = new Dictionary<string, Vector4>();

		static Shader()
		{
			Engine.Resetting += s_GlobalVectors.Clear;
		}

		Shader() { }

		// No shader files exist here, so every name is found; the same name gives the same shader.
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader s;
			if (!s_Shaders.TryGetValue(name, out s) || s == null)
			{
				s = new Shader { name = name };
				s_Shaders[name] = s;
			}
			return s;
		}

		// Each distinct property name gets its own number, the same one every time.
		public static int PropertyToID(string name)
		{
			int id;
			if (!s_Ids.TryGetValue(name, out id))
			{
				id = s_Ids.Count + 1;
				s_Ids[name] = id;
			}
			return id;
		}

		public static void SetGlobalVector(string propertyName, Vector4 vec) { s_GlobalVectors[propertyName] = vec; }

		// Compiling every shader ahead of use: there is nothing to compile.
		public static void WarmupAllShaders() { }
	}

	public class Material : Object
	{
		Shader m_Shader;
		Color m_Color = Color.white;
		int m_RenderQueue = 2000;
		List<string> m_Keywords = new List<string>();

		Material() { }

		public Material(Shader shader)
		{
			if (shader == null) throw new ArgumentNullException("shader");
			m_Shader = shader;
		}

		// Copies the source's shader and every value set on it.
		public Material(Material source)
		{
			if (source == null) throw new ArgumentNullException("source");
			m_Shader = source.m_Shader;
			m_Color = source.m_Color;
			m_RenderQueue = source.m_RenderQueue;
			m_Keywords = new List<string>(source.m_Keywords);
			name = source.name;
		}

		// Builds a material from shader source text; its shader takes the name quoted after "Shader".
		public Material(string contents)
		{
			string shaderName = "";
			int start = contents.IndexOf('"');
			int end = start < 0 ? -1 : contents.IndexOf('"', start + 1);
			if (end > start) shaderName = contents.Substring(start + 1, end - start - 1);
			m_Shader = Shader.Find(shaderName);
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public int renderQueue { get { return m_RenderQueue; } set { m_RenderQueue = value; } }

		public void EnableKeyword(string keyword)
		{
			if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword);
		}
		public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }

		// Readying a pass for drawing: always possible, nothing is drawn.
		public bool SetPass(int pass) { return true; }
	}

	// Per-renderer overrides of material values, keyed by property id.
	public sealed class MaterialPropertyBlock
	{
		internal Dictionary<int, object> m_Values = new Dictionary<int, object>();

		public void AddColor(string name, Color value) { AddColor(Shader.PropertyToID(name), value); }
		public void AddColor(int nameID, Color value) { m_Values[nameID] = value; }
		public void AddFloat(string name, float value) { AddFloat(Shader.PropertyToID(name), value); }
		public void AddFloat(int nameID, float value) { m_Values[nameID] = value; }
		public void AddVector(string name, Vector4 value) { m_Values[Shader.PropertyToID(name)] = value; }
		public void AddTexture(string name, Texture value) { m_Values[Shader.PropertyToID(name)] = value; }

		public Texture GetTexture(string name)
		{
			object v;
			return m_Values.TryGetValue(Shader.PropertyToID(name), out v) ? v as Texture : null;
		}

		public void Clear() { m_Values.Clear(); }
	}
}
