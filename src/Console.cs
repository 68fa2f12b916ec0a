/*
 * Captures Unity log messages into an in-memory list and draws them as an on-screen overlay with
 * immediate-mode GUI. OnEnable registers HandleLog as the log callback. HandleLog appends each
 * message and trims the oldest once the list passes maxLogs. OnGUI reads the same list to draw
 * filter toggles and a scrolling, colour-coded view. Update flips showConsoleButton on a
 * five-finger touch or the backquote key, and OnGUI draws nothing until that flag is set. The
 * button skin and its two flat textures are built lazily once and shared by all instances.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class Console : MonoBehaviour
{
	/// <summary>
	/// One captured message: the text, the stack trace Unity passed with it, and its severity,
	/// which OnGUI uses to filter and colour it.
	/// </summary>
	public class Log
	{
		public string logString;
		public string stackTrace;
		public LogType type;

		public Log(string logString, string stackTrace, LogType type)
		{
			this.logString = logString;
			this.stackTrace = stackTrace;
			this.type = type;
		}
	}

	// Set this to true when you want to enable debug build only.
	public bool debugModeOnly = true;

	public bool showConsoleButton;
	public bool showConsole;
	public bool verboseLogs = true;
	public bool showLogs = true;
	public bool showWarnings = true;
	public bool showErrors = true;

	public List<Log> logs = new List<Log>();
	Vector2 scroll;
	float lastTime;

	/// <summary>
	/// Upper bound on stored messages; HandleLog drops the oldest entries once the count goes past
	/// it.
	/// </summary>
	public int maxLogs = 100;
	/// <summary>
	/// Opacity of the log box background, driven by the slider that OnGUI draws above the list.
	/// </summary>
	public float alpha = 0.5f;

	void OnEnable ()
	{
		if (debugModeOnly)
		{
			// In a non-debug build this disables the component, so the callback below is never
			// registered and both OnGUI and HandleLog return early.
			enabled = Debug.isDebugBuild;
		}
		if (enabled)
		{
			Application.RegisterLogCallback(HandleLog);
		}
	}

	/// <summary>
	/// A 1x1 white texture used for pressed and hovered button states; it is created on first
	/// access and kept for every later call.
	/// </summary>
	static Texture2D _flatTexture;
	static Texture2D flatTexture
	{
		get
		{
			if (_flatTexture == null)
			{
				_flatTexture = new Texture2D(1, 1);
				_flatTexture.SetPixel(0, 0, Color.white);
				_flatTexture.Apply();
			}
			return _flatTexture;
		}
	}

	/// <summary>
	/// A 1x1 light grey texture for resting and focused buttons and for the slider thumb.
	/// </summary>
	static Texture2D _flatTextureNormal;
	static Texture2D flatTextureNormal
	{
		get
		{
			if (_flatTextureNormal == null)
			{
				_flatTextureNormal = new Texture2D(1, 1);
				_flatTextureNormal.SetPixel(0, 0, new Color(0.9f, 0.9f, 0.9f, 1));
				_flatTextureNormal.Apply();
			}
			return _flatTextureNormal;
		}
	}

	static GUISkin _skin;
	static GUISkin skin
	{
		get
		{
			if (_skin == null)
			{
				// Works on a copy of the current skin so the edits below leave the default skin as
				// it was; the 40-pixel sizes make sliders and scrollbars large enough for a
				// finger.
				_skin = Instantiate(GUI.skin) as GUISkin;

				_skin.button.active.background = flatTexture;
				_skin.button.active.textColor = Color.black;

				_skin.button.hover.background = flatTexture;
				_skin.button.hover.textColor = Color.black;

				_skin.button.focused.background = flatTextureNormal;
				_skin.button.focused.textColor = Color.black;

				_skin.button.normal.background = flatTextureNormal;
				_skin.button.normal.textColor = Color.black;

				_skin.horizontalSlider.fixedHeight = 40;

				_skin.horizontalSliderThumb.fixedHeight = 40;
				_skin.horizontalSliderThumb.fixedWidth = 40;
				_skin.horizontalSliderThumb.active.background = flatTextureNormal;
				_skin.horizontalSliderThumb.active.textColor = Color.black;

				_skin.horizontalSliderThumb.hover.background = flatTextureNormal;
				_skin.horizontalSliderThumb.hover.textColor = Color.black;

				_skin.horizontalSliderThumb.focused.background = flatTextureNormal;
				_skin.horizontalSliderThumb.focused.textColor = Color.black;

				_skin.horizontalSliderThumb.normal.background = flatTextureNormal;

				_skin.verticalScrollbar.fixedWidth = 40;
				_skin.verticalScrollbarThumb.fixedWidth = 40;
				_skin.verticalScrollbarDownButton.fixedWidth = 40;
				_skin.verticalScrollbarUpButton.fixedWidth = 40;
			}
			return _skin;
		}
	}

	/*
	 * Capture debug console output to our Log class.
	 * Keep in mind that Unity's output may be called from another thread.
	 * So, this function must be thread safe!
	 */
	void HandleLog (string logString, string stackTrace, LogType type)
	{
		if (!enabled) return;
		if (logs == null) logs = new List<Log>();
		// Messages containing this phrase, in any letter case, are dropped before they reach the
		// list.
		if (logString.ToLower().Contains("skipping profile frame.")) return;

		logs.Add(new Log(logString, stackTrace, type));

		// Trims from the front, where the oldest entries sit: with maxLogs at 100 and 101 entries,
		// RemoveRange(0, 1) drops the first one.
		if (logs.Count > maxLogs)
		{
			logs.RemoveRange(0, logs.Count - maxLogs);
		}
	}

	void OnGUI ()
	{
		// Nothing is drawn until Update or OpenConsole sets showConsoleButton.
		if (!enabled || !showConsoleButton) return;

		GUI.skin = skin;
		GUILayout.BeginHorizontal(string.Empty, GUILayout.Width(Screen.width));
		if (GUILayout.Button("Show Console", GUILayout.ExpandWidth(true), GUILayout.Height(40)))
		{
			showConsole = !showConsole;
		}

		if (showConsole)
		{
			// Each filter button is tinted in its category colour while on and grey while off; a
			// click flips the matching flag, which the list below reads in the same pass.
			GUI.backgroundColor = showLogs ? Color.white : Color.grey;
			if (GUILayout.Button("L", GUILayout.Width(40), GUILayout.Height(40)))
			{
				showLogs = !showLogs;
			}

			GUI.backgroundColor = showWarnings ? Color.yellow : Color.grey;
			if (GUILayout.Button("W", GUILayout.Width(40), GUILayout.Height(40)))
			{
				showWarnings = !showWarnings;
			}

			GUI.backgroundColor = showErrors ? Color.red : Color.grey;
			if (GUILayout.Button("E", GUILayout.Width(40), GUILayout.Height(40)))
			{
				showErrors = !showErrors;
			}

			GUI.backgroundColor = verboseLogs ? Color.white : Color.grey;
			if (GUILayout.Button("Trc", GUILayout.Width(40), GUILayout.Height(40)))
			{
				verboseLogs = !verboseLogs;
			}

			GUI.backgroundColor = Color.white;
			if (GUILayout.Button("Clear", GUILayout.Width(60), GUILayout.Height(40)))
			{
				logs.Clear();
			}
		}
		GUILayout.EndHorizontal();

		// The slider and log box appear only while the console is open and at least one message
		// has been stored.
		if (logs != null && logs.Count > 0 && showConsole)
		{
			alpha = GUILayout.HorizontalSlider(alpha, 0f, 1f);
			GUI.backgroundColor = new Color(0f, 0f, 0f, alpha);
			GUILayout.BeginVertical("button");
			scroll = GUILayout.BeginScrollView(scroll);

			// Walks the list backwards so the newest message is drawn at the top.
			for (int i = logs.Count - 1; i >= 0; i--)
			{
				// Exceptions share the red error filter, asserts share the yellow warning filter,
				// and every other type falls under the plain log filter.
				if (logs[i].type == LogType.Error || logs[i].type == LogType.Exception)
				{
					if (!showErrors) continue;
					GUI.color = Color.red;
				}
				else if (logs[i].type == LogType.Warning || logs[i].type == LogType.Assert)
				{
					if (!showWarnings) continue;
					GUI.color = Color.yellow;
				}
				else
				{
					if (!showLogs) continue;
					GUI.color = Color.white;
				}

				// The Trc toggle decides whether the stack trace is added on a second line.
				if (verboseLogs)
				{
					GUILayout.Label(string.Format("<b>{0}</b> : {1}\n<i>{2}</i>", logs[i].type.ToString().ToUpper(), logs[i].logString, logs[i].stackTrace));
				}
				else
				{
					GUILayout.Label(string.Format("<b>{0}</b> : {1}", logs[i].type.ToString().ToUpper(), logs[i].logString));
				}

				GUILayout.Space(0);
			}

			GUILayout.EndScrollView();
			GUILayout.EndVertical();
		}
	}

	/// <summary>
	/// True only when exactly count touches are on screen and at least one of them began this
	/// frame, so holding five fingers down toggles once rather than every frame.
	/// </summary>
	bool AnyTouchesDown(int count)
	{
		if (Input.touchCount != count)
		{
			return false;
		}

		for (int i = 0; i < Input.touchCount; ++i)
		{
			if (Input.GetTouch(i).phase == TouchPhase.Began)
			{
				return true;
			}
		}

		return false;
	}

	void CloseConsole()
	{
		showConsoleButton = false;
	}
	void OpenConsole()
	{
		showConsoleButton = true;
	}

	void Update()
	{
		if (AnyTouchesDown(5) || Input.GetKeyDown(KeyCode.BackQuote))
		{
			showConsoleButton = !showConsoleButton;
		}
	}
}
