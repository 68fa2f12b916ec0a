// Stand-in for the engine's player loop: the host's handle that runs frames, scenes and the scripts' messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<Object> assets = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<Component> pendingStart = new List<Component>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<string> sceneOrder = new List<string>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static List<GameObject> deferred;
		static string pendingScene;
		static AsyncOperation pendingOperation;
		static float fixedAccumulator;

		public static event Action FixedStep;
		public static event Action PreUpdate;
		public static event Action EndFrame;
		public static event Action Resetting;

		/// Length of one frame in seconds, unscaled.
		public static float FrameTime = 1f / 60f;
		/// When set, every Debug.Log line is written to standard output.
		public static bool LogToConsole;
		public static string LoadedScene { get; internal set; } = "";

		internal static bool Deferring { get { return deferred != null; } }
		internal static IEnumerable<GameObject> AllGameObjects() { return gameObjects.ToArray(); }
		internal static void Register(GameObject go)
		{
			gameObjects.Add(go);
			deferred?.Add(go);
		}
		internal static void Unregister(GameObject go) { gameObjects.Remove(go); }

		public static void RegisterScene(string name, Action build)
		{
			if (!scenes.ContainsKey(name)) sceneOrder.Add(name);
			scenes[name] = build;
		}
		internal static bool HasScene(string name) { return scenes.ContainsKey(name); }
		internal static string SceneName(int index) { return index >= 0 && index < sceneOrder.Count ? sceneOrder[index] : null; }
		internal static int SceneIndex(string name) { return sceneOrder.IndexOf(name); }

		/// Runs a builder as a scene load does: Awake and OnEnable come once every object is made and wired.
		public static void Build(Action build)
		{
			var made = deferred = new List<GameObject>();
			try { build(); }
			finally { deferred = null; }
			foreach (GameObject go in made)
			{
				if (!go.destroyed && !go.isAsset && go.activeInHierarchy) AwakenObject(go);
			}
		}

		/// Takes a GameObject tree out of the scene, as a prefab asset that Resources or Instantiate hand on.
		public static GameObject MakePrefab(GameObject go)
		{
			foreach (GameObject g in go.SelfAndDescendants(true).ToList())
			{
				g.isAsset = true;
				g.keepOnLoad = true;
				gameObjects.Remove(g);
			}
			return go;
		}

		/// Destroys every object and clears the loop's state, for a fresh start.
		public static void Reset()
		{
			foreach (GameObject go in gameObjects.ToArray())
			{
				try { go.DestroyNow(); } catch (Exception) { }
			}
			gameObjects.Clear(); assets.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
			pendingStart.Clear(); scenes.Clear(); sceneOrder.Clear();
			pendingScene = null; pendingOperation = null; fixedAccumulator = 0; LoadedScene = "";
			Time.Reset();
			Resetting?.Invoke();
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) RunFrame();
		}

		static void RunFrame()
		{
			// Every frame advances by the fixed FrameTime, where Unity uses the time actually
			// measured since the last frame.
			Time.BeginFrame(FrameTime);
			RunStarts();
			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.inFixedStep = true;
				Time.fixedTime += Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
				Safe(FixedStep);
				Resume(c => c.wait is WaitForFixedUpdate);
				Time.inFixedStep = false;
			}
			Safe(PreUpdate);
			RunStarts();
			Broadcast("Update");
			Resume(c => c.wait == null || c.wait is WaitForSeconds w && Time.time >= c.resumeAt
				|| c.wait is Coroutine n && n.done || c.wait is AsyncOperation a && a.isDone);
			RunInvokes();
			Broadcast("LateUpdate");
			foreach (Camera cam in Object.FindObjectsOfType<Camera>())
			{
				Camera.current = cam;
				foreach (string message in new[] { "OnPreCull", "OnPreRender", "OnPostRender" })
				{
					foreach (MonoBehaviour m in cam.GetComponents<MonoBehaviour>())
					{
						if (m.enabled && m.started) Call(m, message, null);
					}
				}
				Camera.current = null;
			}
			// OnGUI runs once per frame here, while Unity may call it several times a frame, once
			// for each GUI event such as layout and repaint.
			Broadcast("OnGUI");
			Resume(c => c.wait is WaitForEndOfFrame);
			Safe(EndFrame);
			// Queued destroys run after the render messages, OnGUI and the end-of-frame resumes,
			// whereas Unity finishes delayed destruction after the Update loop and before
			// rendering.
			foreach (var pair in destroyQueue.ToArray())
			{
				if (pair.Value > Time.time) continue;
				destroyQueue.Remove(pair);
				pair.Key.DestroyNow();
			}
			// A held async load (allowSceneActivation off) waits at 0.9 progress, as the engine's does.
			if (pendingScene != null && (pendingOperation == null || pendingOperation.allowSceneActivation)) LoadNow();
			else if (pendingScene != null) pendingOperation.progress = 0.9f;
		}

		static void Safe(Action a)
		{
			try { a?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		// --- scenes ---
		internal static AsyncOperation QueueLoad(string name)
		{
			if (!scenes.ContainsKey(name))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return new AsyncOperation { isDone = true };
			}
			pendingScene = name;
			return pendingOperation = new AsyncOperation();
		}

		static void LoadNow()
		{
			string name = pendingScene;
			AsyncOperation op = pendingOperation;
			pendingScene = null; pendingOperation = null;
			foreach (GameObject go in gameObjects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToArray()) go.DestroyNow();
			LoadedScene = name;
			Build(scenes[name]);
			int index = SceneIndex(name);
			foreach (GameObject go in gameObjects.ToArray()) go.SendMessage("OnLevelWasLoaded", index, SendMessageOptions.DontRequireReceiver);
			if (op != null) { op.isDone = true; op.progress = 1f; }
		}

		internal static void Unload(string name)
		{
			foreach (GameObject go in gameObjects.Where(g => g.transform.parent == null && g.scene == name && !g.keepOnLoad).ToArray()) go.DestroyNow();
		}

		// --- life cycle ---
		static void AwakenObject(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!c.destroyed) Awaken(c);
			}
		}

		internal static void Awaken(Component c)
		{
			if (c.gameObject.isAsset) return;
			if (!c.awoken)
			{
				c.awoken = true;
				Call(c, "Awake", null);
			}
			if (!c.destroyed && (!(c is Behaviour b) || b.enabled) && c.gameObject.activeInHierarchy) Enable(c);
		}

		static void Enable(Component c)
		{
			if (c.enableCalled) return;
			c.enableCalled = true;
			Call(c, "OnEnable", null);
			if (!c.started && c is MonoBehaviour) pendingStart.Add(c);
		}

		internal static void Disable(Component c, bool wasActive)
		{
			if (!c.enableCalled) return;
			c.enableCalled = false;
			Call(c, "OnDisable", null);
		}

		internal static void DestroyMessage(Component c, bool wasActive)
		{
			coroutines.RemoveAll(r => r.owner == c);
			invokes.RemoveAll(r => r.owner == c);
			if (c.awoken) Call(c, "OnDestroy", null);
		}

		internal static void ActiveChanged(GameObject root, bool active)
		{
			if (root.isAsset) return;
			foreach (GameObject go in root.SelfAndDescendants(true).ToArray())
			{
				if (active)
				{
					if (go.activeInHierarchy) AwakenObject(go);
					continue;
				}
				if (!go.activeSelf && go != root) continue;
				foreach (Component c in go.components.ToArray()) Disable(c, true);
				coroutines.RemoveAll(r => r.owner.gameObject == go);
			}
		}

		internal static void EnabledChanged(Behaviour b, bool enabled)
		{
			if (enabled) Awaken(b);
			else Disable(b, true);
		}

		static void RunStarts()
		{
			while (pendingStart.Count > 0)
			{
				Component[] batch = pendingStart.ToArray();
				pendingStart.Clear();
				foreach (Component c in batch)
				{
					if (c.destroyed || c.started || !c.enableCalled) continue;
					c.started = true;
					Call(c, "Start", null);
				}
			}
		}

		static void Broadcast(string message)
		{
			foreach (GameObject go in gameObjects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
				{
					if (c is MonoBehaviour m && m.started && m.enabled && !m.destroyed && go.activeInHierarchy) Call(m, message, null);
				}
			}
		}

		static MethodInfo Find(Type type, string name, bool hasArg)
		{
			if (methods.TryGetValue((type, name, hasArg), out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
			{
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
					.OrderBy(x => x.GetParameters().Length == (hasArg ? 1 : 0) ? 0 : 1).FirstOrDefault();
			}
			return methods[(type, name, hasArg)] = m;
		}

		/// Calls a message method by name on one object, as the engine does; false when it has none.
		internal static bool Call(object target, string name, object arg)
		{
			MethodInfo m = Find(target.GetType(), name, arg != null);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) };
			try
			{
				object result = m.Invoke(target, args);
				// Any message method that returns an enumerator is started as a coroutine here,
				// while Unity allows this only for some messages such as Start and reports an
				// error for Update.
				if (result is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e, null);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return true;
		}

		// --- coroutines ---
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			if (routine == null || !owner.gameObject.activeInHierarchy)
			{
				if (routine != null) Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				c.done = true;
				return c;
			}
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine c in coroutines.Where(c => c.owner == owner && match(c)).ToArray())
			{
				c.done = true;
				coroutines.Remove(c);
			}
		}

		static void Resume(Func<Coroutine, bool> ready)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (!c.done && !c.fresh && ready(c)) Step(c);
				c.fresh = false;
			}
		}

		static void Step(Coroutine c)
		{
			c.fresh = true;
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more || c.done)
			{
				c.done = true;
				coroutines.Remove(c);
				return;
			}
			object current = c.routine.Current;
			if (current is IEnumerator nested) current = StartCoroutine(c.owner, nested, null);
			c.wait = current as YieldInstruction;
			if (current is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
		}

		// --- delayed calls ---
		class Invocation
		{
			public MonoBehaviour owner; public string method; public float at; public float repeat;
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			invokes.Add(new Invocation { owner = owner, method = method, at = Time.time + time, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string method) { invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method)); }
		internal static bool IsInvoking(MonoBehaviour owner, string method) { return invokes.Any(i => i.owner == owner && (method == null || i.method == method)); }

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.at > Time.time || !invokes.Contains(i)) continue;
				if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
				if (i.owner != null && i.owner.isActiveAndEnabled) Call(i.owner, i.method, null);
			}
		}

		internal static void QueueDestroy(Object obj, float t) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
	}
}
