// Stand-in for the engine's immediate-mode GUI and text components: no screen, so controls draw nothing, buttons are never pressed and sliders keep their value.
using System;

namespace UnityEngine
{
	public enum FontStyle { Normal, Bold }

	[Serializable]
	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = Color.black;
	}

	[Serializable]
	public class GUIStyle
	{
		public string name { get; set; } = "";
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState hover { get; set; } = new GUIStyleState();
		public GUIStyleState active { get; set; } = new GUIStyleState();
		public GUIStyleState focused { get; set; } = new GUIStyleState();
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }

		// A style named by a string is the current skin's style of that name.
		public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
		public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
		public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
		public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };
		public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle { name = "horizontalsliderthumb" };
		public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };
		public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle { name = "verticalscrollbarthumb" };
		public GUIStyle verticalScrollbarUpButton { get; set; } = new GUIStyle { name = "verticalscrollbarupbutton" };
		public GUIStyle verticalScrollbarDownButton { get; set; } = new GUIStyle { name = "verticalscrollbardownbutton" };

		// Looks the style up by name, ignoring case; an empty name is the plain style.
		public GUIStyle GetStyle(string styleName)
		{
			if (string.IsNullOrEmpty(styleName)) return new GUIStyle();
			foreach (GUIStyle s in new[] { box, label, button, horizontalSlider, horizontalSliderThumb, verticalScrollbar, verticalScrollbarThumb, verticalScrollbarUpButton, verticalScrollbarDownButton })
			{
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			}
			Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return new GUIStyle { name = styleName };
		}
	}

	public static class GUI
	{
		static GUISkin s_Skin, s_Default;

		static GUI()
		{
			Engine.Resetting += () =>
			{
				s_Skin = null;
				color = backgroundColor = contentColor = Color.white;
			};
		}

		public static GUISkin skin
		{
			get
			{
				if (s_Skin != null) return s_Skin;
				if (s_Default == null) s_Default = new GUISkin { name = "GameSkin" };
				return s_Default;
			}
			set { s_Skin = value; }
		}

		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
	}

	public sealed class GUILayoutOption
	{
		internal readonly string type;
		internal readonly object value;

		internal GUILayoutOption(string type, object value)
		{
			this.type = type;
			this.value = value;
		}
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption("width", width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption("height", height); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("expandWidth", expand); }

		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void FlexibleSpace() { }
		public static void Space(float pixels) { }

		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
	}

	public class GUIText : Behaviour
	{
		public string text { get; set; } = "";
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
	}
}
