// Stand-in for the engine's GameObject: components, activation, tags, layers, messages and find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		Transform trans;
		bool activeSelfValue = true;
		internal bool isAsset;
		internal string scene = Engine.LoadedScene;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null, true) { }
		public GameObject(string name, params Type[] components) : this(name, components.FirstOrDefault(c => typeof(Transform).IsAssignableFrom(c)), false)
		{
			foreach (Type t in components)
			{
				if (!typeof(Transform).IsAssignableFrom(t)) AddComponentSilently(t);
			}
			ActivateTree();
		}

		internal GameObject(string name, Type transformType, bool activate)
		{
			this.name = name;
			trans = (Transform)Activator.CreateInstance(transformType ?? typeof(Transform));
			trans.Attach(this);
			components.Add(trans);
			Engine.Register(this);
		}

		public Transform transform { get { return trans; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is kept here, while Unity throws when the assigned tag is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept here, while Unity only accepts layers 0 to 31 and logs an error for
		/// other values.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy { get { return !destroyed && activeSelfValue && (trans.parent == null || trans.parent.gameObject.activeInHierarchy); } }
		/// <summary>
		/// This is a plain string comparison; Unity logs an error when the tag asked about is not
		/// defined in the project.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		public void SetActive(bool value)
		{
			if (value == activeSelfValue) return;
			bool was = activeInHierarchy;
			activeSelfValue = value;
			if (was != activeInHierarchy) Engine.ActiveChanged(this, !was);
		}
		internal void SetActiveSilently(bool value) { activeSelfValue = value; }

		// Calls Awake/OnEnable on a freshly made tree once it is whole.
		internal void ActivateTree()
		{
			if (activeInHierarchy && !Engine.Deferring) Engine.ActiveChanged(this, true);
		}

		internal void ReplaceTransform(Transform t)
		{
			Transform old = trans;
			t.Attach(this);
			t.CopyFrom(old);
			components[components.IndexOf(old)] = t;
			trans = t;
			old.destroyed = true;
		}

		internal Component AddComponentSilently(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			Cloner.FillSerialized(c, 0);
			c.Attach(this);
			components.Add(c);
			return c;
		}

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (!type.IsInstanceOfType(trans)) ReplaceTransform((Transform)Activator.CreateInstance(type));
				return trans;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type need in new[] { r.m_Type0, r.m_Type1 })
				{
					if (need != null && GetComponent(need) == null) AddComponent(need);
				}
			}
			Component c = AddComponentSilently(type);
			if (activeInHierarchy && !Engine.Deferring) Engine.Awaken(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component[] GetComponents(Type type) { return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray(); }
		public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }

		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform child in trans.children.ToArray())
			{
				foreach (GameObject g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
			}
		}
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return SelfAndDescendants(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null); }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray(); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = trans; t != null; t = t.parent)
			{
				Component c = t.gameObject.GetComponent(type);
				if (c != null && t.gameObject.activeInHierarchy) return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive = false) { return GetComponentsInParent<Component>(includeInactive).Where(type.IsInstanceOfType).ToArray(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			for (Transform t = trans; t != null; t = t.parent)
			{
				if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
			}
			return list.ToArray();
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour && !c.destroyed) received |= Engine.Call(c, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		/// <summary>
		/// The options argument is ignored here: each object gets DontRequireReceiver, so no error
		/// is logged when nothing receives the message, unlike Unity with RequireReceiver.
		/// </summary>
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			for (Transform t = trans; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		/// <summary>
		/// The options argument is ignored here as well, so a missing receiver never logs an error.
		/// </summary>
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			foreach (GameObject g in SelfAndDescendants(false).ToArray()) g.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				string first = path.Split('/')[0];
				foreach (GameObject root in Engine.AllGameObjects().Where(g => g.trans.parent == null && g.name == first && g.activeInHierarchy))
				{
					Transform t = path == first ? root.trans : root.trans.Find(path.Substring(first.Length + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Engine.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			foreach (Transform child in trans.children.ToArray()) child.gameObject.DestroyNow();
			bool wasActive = activeInHierarchy;
			foreach (Component c in components.ToArray()) Engine.Disable(c, wasActive);
			foreach (Component c in components.ToArray()) Engine.DestroyMessage(c, wasActive);
			foreach (Component c in components) c.destroyed = true;
			if (trans.parent != null) trans.parent.children.Remove(trans);
			destroyed = true;
			Engine.Unregister(this);
		}
	}
}
