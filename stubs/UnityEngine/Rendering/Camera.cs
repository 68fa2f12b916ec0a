// Stand-in for the engine's Camera and Screen: no picture is made, but projections between world, viewport and screen are real perspective/orthographic maths.
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		Matrix4x4 m_Projection;
		bool m_CustomProjection;
		Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); }
		}

		// The camera now rendering; nothing is ever rendered here.
		public static Camera current { get; internal set; }

		// Normalised part of the screen the camera covers.
		public Rect rect
		{
			get { return m_Rect; }
			set { m_Rect = Rect.MinMaxRect(Mathf.Clamp01(value.xMin), Mathf.Clamp01(value.yMin), Mathf.Clamp01(value.xMax), Mathf.Clamp01(value.yMax)); }
		}

		Rect pixels
		{
			get { return new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height); }
		}

		public float aspect
		{
			get
			{
				Rect p = pixels;
				return p.height > 0f ? p.width / p.height : 1f;
			}
		}

		// Built from the settings above unless one was set; ResetProjectionMatrix goes back to building it.
		public Matrix4x4 projectionMatrix
		{
			get { return m_CustomProjection ? m_Projection : BuildProjection(); }
			set { m_Projection = value; m_CustomProjection = true; }
		}

		public void ResetProjectionMatrix() { m_CustomProjection = false; }

		Matrix4x4 BuildProjection()
		{
			float n = nearClipPlane, f = farClipPlane;
			var m = new Matrix4x4();
			if (orthographic)
			{
				m.m00 = 1f / (orthographicSize * aspect);
				m.m11 = 1f / orthographicSize;
				m.m22 = -2f / (f - n);
				m.m23 = -(f + n) / (f - n);
				m.m33 = 1f;
			}
			else
			{
				float cot = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				m.m00 = cot / aspect;
				m.m11 = cot;
				m.m22 = (f + n) / (n - f);
				m.m23 = 2f * f * n / (n - f);
				m.m32 = -1f;
			}
			return m;
		}

		// Camera space looks down -z, as the engine's does; the transform's scale is ignored.
		Matrix4x4 worldToCamera
		{
			get
			{
				Matrix4x4 flip = Matrix4x4.identity;
				flip.m22 = -1f;
				return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
			}
		}

		// x, y from 0 to 1 across the camera's view; z is the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 c = worldToCamera.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(c.x, c.y, c.z, 1f);
			float w = clip.w == 0f ? 1f : clip.w;
			return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, -c.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect p = pixels;
			return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixels;
			return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
		}

		// From the near plane through the viewport point towards the far plane.
		public Ray ViewportPointToRay(Vector3 position)
		{
			Matrix4x4 inverse = (projectionMatrix * worldToCamera).inverse;
			float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
			Vector3 near = inverse.MultiplyPoint(new Vector3(x, y, -1f));
			Vector3 far = inverse.MultiplyPoint(new Vector3(x, y, 1f));
			return new Ray(near, far - near);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}

	public static class Screen
	{
		static int s_Width = 1024, s_Height = 768;

		static Screen()
		{
			Engine.Resetting += () =>
			{
				s_Width = 1024;
				s_Height = 768;
				sleepTimeout = -2;
			};
		}

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		// A plain desktop display.
		public static float dpi { get { return 96f; } }
		// -1 never sleeps, -2 follows the system setting.
		public static int sleepTimeout { get; set; } = -2;
	}
}
