/*
 * Counts frames and, once more than updateInterval real seconds have passed, sets fps to frames
 * divided by the elapsed time. OnGUI draws the value as a label while showFps is on, and releasing
 * F5 toggles it.
 */
using UnityEngine;

namespace ZalmeLio {
	[AddComponentMenu(@"DorreFen Toolkit/UI/FPSCounter")]
	public class FPSCounter : MonoBehaviour {
		public float				updateInterval = 0.5f;
		public bool					relativePosition	= true;
		public Vector2				position;
		public Vector2				size;
		public string				style = "box";
		public GUISkin				skin;
	
		public bool					showFps;

		private float				lastInterval;
		private int					frames = 0;
		private float				fps;

		// Use this for initialization
		void Start () {
			lastInterval		= Time.realtimeSinceStartup;
			frames				= 0;
		}

		void OnGUI() {
			if (showFps) {
				float				x, y;
				x = position.x; y = position.y;
				if (relativePosition) {
					x = Mathf.Clamp01(x);
					y = Mathf.Clamp01(y);
					// In relative mode the position is a 0..1 fraction of the free screen space,
					// so x 0.5 on a 1000-pixel-wide screen with size 100 gives 450.
					x *= Screen.width - size.x;
					y *= Screen.height - size.y;
				}

				if (skin != null) {
					GUI.Label(new Rect(x, y, size.x, size.y), fps.ToString("00") + " FPS", skin.GetStyle(style));
				}
				else {
					GUI.Label(new Rect(x, y, size.x, size.y), fps.ToString("00") + " FPS", style);
				}
			}
		}
	
		// Update is called once per frame
		void Update () {
			if (Input.GetKeyUp(KeyCode.F5)) {
				showFps = !showFps;
			}

			frames++;

			float		timeNow = Time.realtimeSinceStartup;
			// realtimeSinceStartup ignores Time.timeScale. For example, 30 frames over 0.6 seconds
			// gives 50 FPS.
			if (timeNow > lastInterval + updateInterval) {
				fps				= frames / (timeNow - lastInterval);
				frames			= 0;
				lastInterval	= timeNow;
			}
		}
	}
}
