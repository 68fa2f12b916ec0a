// Stand-in for the engine's Input: keys, buttons, axes, mouse and touches, fed by the host or a test.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode
	{
		None = 0,
		Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		/// <summary>
		/// From UpArrow on, the numbers here differ from Unity's, where UpArrow is 273 and Mouse0
		/// is 323, so a key stored as an integer comes back as another key.
		/// </summary>
		UpArrow = 256, DownArrow, RightArrow, LeftArrow,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Menu,
		Mouse0, Mouse1, Mouse2
	}

	public struct Touch
	{
		internal float changedAt;

		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum CursorLockMode { None, Locked }

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
		static readonly HashSet<string> heldButtons = new HashSet<string>(), pressedButtons = new HashSet<string>(), releasedButtons = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly List<Touch> touchList = new List<Touch>();
		static Vector3 mouse, mouseDelta;
		static bool suppressed;

		// The default input manager's entries for the names the scripts use.
		static readonly Dictionary<string, KeyCode[]> buttonKeys = new Dictionary<string, KeyCode[]>
		{
			{ "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } },
			{ "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
			{ "Jump", new[] { KeyCode.Space } },
		};
		static readonly Dictionary<string, KeyCode[]> axisKeys = new Dictionary<string, KeyCode[]>
		{
			// negative keys, then positive keys
			{ "Horizontal", new[] { KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow } },
			{ "Vertical", new[] { KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow } },
		};
		static readonly Dictionary<string, KeyCode> keyNames = new Dictionary<string, KeyCode>
		{
			{ "backspace", KeyCode.Backspace }, { "tab", KeyCode.Tab }, { "return", KeyCode.Return }, { "escape", KeyCode.Escape },
			{ "space", KeyCode.Space }, { "`", KeyCode.BackQuote }, { "delete", KeyCode.Delete },
			{ "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "right", KeyCode.RightArrow }, { "left", KeyCode.LeftArrow },
			{ "right shift", KeyCode.RightShift }, { "left shift", KeyCode.LeftShift }, { "right ctrl", KeyCode.RightControl },
			{ "left ctrl", KeyCode.LeftControl }, { "right alt", KeyCode.RightAlt }, { "left alt", KeyCode.LeftAlt }, { "menu", KeyCode.Menu },
			{ "mouse 0", KeyCode.Mouse0 }, { "mouse 1", KeyCode.Mouse1 }, { "mouse 2", KeyCode.Mouse2 },
		};

		static Input()
		{
			Engine.EndFrame += EndFrame;
			Engine.Resetting += Clear;
		}

		// Edges last for the frame after the change; touches that began or moved then rest, ended ones go.
		static void EndFrame()
		{
			pressed.Clear();
			released.Clear();
			pressedButtons.Clear();
			releasedButtons.Clear();
			mouseDelta = Vector3.zero;
			suppressed = false;
			for (int i = touchList.Count - 1; i >= 0; i--)
			{
				Touch t = touchList[i];
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
				{
					touchList.RemoveAt(i);
					continue;
				}
				t.phase = TouchPhase.Stationary;
				t.deltaPosition = Vector2.zero;
				touchList[i] = t;
			}
		}

		static void Clear()
		{
			held.Clear();
			heldButtons.Clear();
			axes.Clear();
			touchList.Clear();
			mouse = Vector3.zero;
			EndFrame();
			multiTouchEnabled = true;
		}

		static KeyCode KeyFromName(string name)
		{
			string n = name.Trim().ToLowerInvariant();
			if (n.Length == 1 && ((n[0] >= 'a' && n[0] <= 'z') || (n[0] >= '0' && n[0] <= '9')))
				return (KeyCode)n[0];
			if (n.Length >= 2 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 12)
				return KeyCode.F1 + (f - 1);
			if (keyNames.TryGetValue(n, out KeyCode k))
				return k;
			if (Enum.TryParse(name.Trim(), true, out k))
				return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		static bool AnyOf(HashSet<KeyCode> set, string button)
		{
			KeyCode[] keys;
			if (!buttonKeys.TryGetValue(button, out keys))
				return false;
			foreach (KeyCode k in keys)
			{
				if (set.Contains(k))
					return true;
			}
			return false;
		}

		// Host feeding API.
		public static void SetKey(KeyCode key, bool down)
		{
			if (down && held.Add(key))
				pressed.Add(key);
			else if (!down && held.Remove(key))
				released.Add(key);
		}

		public static void SetKey(string name, bool down) { SetKey(KeyFromName(name), down); }

		public static void SetButton(string name, bool down)
		{
			if (down && heldButtons.Add(name))
				pressedButtons.Add(name);
			else if (!down && heldButtons.Remove(name))
				releasedButtons.Add(name);
		}

		public static void SetAxis(string name, float value) { axes[name] = value; }

		public static void SetMouse(Vector3 position)
		{
			mouseDelta += position - mouse;
			mouse = position;
		}

		public static void SetMouse(Vector3 position, int button, bool down)
		{
			SetMouse(position);
			SetKey(KeyCode.Mouse0 + button, down);
		}

		// Begins, moves or ends one finger; deltas are taken from its last change.
		public static void SetTouch(int fingerId, Vector2 position, TouchPhase phase)
		{
			int i = touchList.FindIndex(t => t.fingerId == fingerId);
			// A new finger always gets a tapCount of 1 here, while Unity counts quick repeated
			// taps on mobile.
			Touch touch = i >= 0 ? touchList[i] : new Touch { fingerId = fingerId, position = position, rawPosition = position, tapCount = 1 };
			float now = Time.unscaledTime;
			// A change is seen by the next frame at the earliest, so deltaTime is at least one frame.
			if (i < 0 || phase == TouchPhase.Began)
			{
				touch.rawPosition = position;
				touch.deltaTime = Engine.FrameTime;
			}
			else
				touch.deltaTime = Mathf.Max(now - touch.changedAt, Engine.FrameTime);
			touch.deltaPosition = i < 0 || phase == TouchPhase.Began ? Vector2.zero : position - touch.position;
			touch.position = position;
			touch.phase = phase;
			touch.changedAt = now;
			if (i >= 0)
				touchList[i] = touch;
			else
				touchList.Add(touch);
		}

		// Queries the scripts make.
		public static bool GetKeyDown(KeyCode key) { return !suppressed && pressed.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !suppressed && released.Contains(key); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }

		/// <summary>
		/// A name that is neither in buttonKeys nor fed through SetButton gives false here, while
		/// Unity throws ArgumentException for a button that is not set up.
		/// </summary>
		public static bool GetButton(string name) { return !suppressed && (heldButtons.Contains(name) || AnyOf(held, name)); }
		public static bool GetButtonDown(string name) { return !suppressed && (pressedButtons.Contains(name) || AnyOf(pressed, name)); }
		public static bool GetButtonUp(string name) { return !suppressed && (releasedButtons.Contains(name) || AnyOf(released, name)); }

		/// <summary>
		/// Keyboard axes jump straight to -1, 0 or 1 here, while Unity's GetAxis eases toward them
		/// with gravity and sensitivity. An unknown axis name gives 0 here instead of Unity's
		/// ArgumentException.
		/// </summary>
		public static float GetAxis(string name)
		{
			if (suppressed)
				return 0f;
			float value;
			axes.TryGetValue(name, out value);
			if (name == "Mouse X")
				return value + mouseDelta.x * 0.1f;
			if (name == "Mouse Y")
				return value + mouseDelta.y * 0.1f;
			KeyCode[] keys;
			if (axisKeys.TryGetValue(name, out keys))
			{
				if (held.Contains(keys[0]) || held.Contains(keys[1]))
					value -= 1f;
				if (held.Contains(keys[2]) || held.Contains(keys[3]))
					value += 1f;
				value = Mathf.Clamp(value, -1f, 1f);
			}
			return value;
		}

		public static void ResetInputAxes()
		{
			suppressed = true;
			pressed.Clear();
			released.Clear();
			pressedButtons.Clear();
			releasedButtons.Clear();
			mouseDelta = Vector3.zero;
		}

		public static bool anyKeyDown { get { return !suppressed && (pressed.Count > 0 || pressedButtons.Count > 0); } }
		public static Vector3 mousePosition { get { return mouse; } }
		/// <summary>
		/// Turning this off does not limit touches to one here, as Unity does. SetTouch never reads
		/// the flag.
		/// </summary>
		public static bool multiTouchEnabled { get; set; } = true;
		public static int touchCount { get { return touchList.Count; } }
		public static Touch[] touches { get { return touchList.ToArray(); } }
		public static Touch GetTouch(int index) { return touchList[index]; }
	}
}
