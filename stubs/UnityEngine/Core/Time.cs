// Stand-in for the engine's clock: frame time advances by the host's fixed frame length.
namespace UnityEngine
{
	public static class Time
	{
		static float frameDelta;
		internal static bool inFixedStep;

		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float fixedTime { get; internal set; }
		/// <summary>
		/// This advances only once per frame here, while Unity's value follows the real clock even
		/// within a frame.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta * timeScale; } }
		public static float unscaledDeltaTime { get { return frameDelta; } }
		public static int frameCount { get; private set; }

		internal static void BeginFrame(float dt)
		{
			frameDelta = dt;
			frameCount++;
			unscaledTime += dt;
			time += dt * timeScale;
		}

		internal static void Reset()
		{
			time = unscaledTime = fixedTime = frameDelta = 0;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
