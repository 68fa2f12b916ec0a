// Stand-in for the engine's immediate-mode drawing (GL) and editor gizmos: calls keep their state (colour, matrices, vertices) and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GL
	{
		public const int QUADS = 7;

		static readonly Stack<Matrix4x4[]> s_Stack = new Stack<Matrix4x4[]>();
		static readonly List<Vector3> s_Vertices = new List<Vector3>();
		static Matrix4x4 s_Projection = Matrix4x4.identity;
		static Color s_Color = UnityEngine.Color.white;
		static int s_Mode = -1;

		static GL()
		{
			Engine.Resetting += () =>
			{
				s_Stack.Clear();
				s_Vertices.Clear();
				s_Projection = modelview = Matrix4x4.identity;
				s_Color = UnityEngine.Color.white;
				s_Mode = -1;
			};
		}

		public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

		public static void PushMatrix() { s_Stack.Push(new[] { modelview, s_Projection }); }

		public static void PopMatrix()
		{
			if (s_Stack.Count == 0) return;
			Matrix4x4[] m = s_Stack.Pop();
			modelview = m[0];
			s_Projection = m[1];
		}

		// Projection mapping 0..1 in x and y over the view.
		public static void LoadOrtho()
		{
			Matrix4x4 m = Matrix4x4.identity;
			m.m00 = 2f; m.m03 = -1f;
			m.m11 = 2f; m.m13 = -1f;
			m.m22 = -2f; m.m23 = -1f;
			s_Projection = m;
			modelview = Matrix4x4.identity;
		}

		public static void Begin(int mode)
		{
			s_Mode = mode;
			s_Vertices.Clear();
		}

		public static void Color(Color c) { s_Color = c; }
		public static void Vertex3(float x, float y, float z) { s_Vertices.Add(new Vector3(x, y, z)); }
		public static void End() { s_Mode = -1; }
	}

	public static class Gizmos
	{
		static Gizmos()
		{
			Engine.Resetting += () =>
			{
				color = Color.white;
				matrix = Matrix4x4.identity;
			};
		}

		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawGUITexture(Rect screenRect, Texture texture) { }
	}
}
