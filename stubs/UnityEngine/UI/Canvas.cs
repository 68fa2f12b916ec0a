// Stand-in for the engine's canvas types: Canvas, CanvasGroup, the raycast filter and the UI vertex.
namespace UnityEngine
{
	// A disabled canvas is not drawn, so nothing under it is hit by EventSystem.RaycastAll.
	public sealed class Canvas : Behaviour
	{
	}

	public sealed class CanvasGroup : Component
	{
		float m_Alpha = 1f;

		public float alpha
		{
			get { return m_Alpha; }
			set { m_Alpha = Mathf.Clamp01(value); }
		}
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;

		public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, color = new Color32(255, 255, 255, 255), uv0 = Vector2.zero };
	}
}

namespace UnityEngine.UI
{
	public enum CanvasUpdate
	{
		PostLayout = 2
	}
}
