/*
 * Records the name and short type name of Unity objects, descending one level into a GameObject's
 * components, and keeps a shared collector asset that is loaded lazily.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ResourceCollector : ScriptableObject {
	[Serializable]
	public class Resource {
		public Resource(UnityEngine.Object newObject) {
			name = newObject.name;
			// Strips every "UnityEngine." prefix from the full type name, so
			// "UnityEngine.Transform" becomes "Transform". Components are not GameObjects, so
			// recursion stops after one level.
			type = newObject.GetType().ToString().Replace("UnityEngine.", string.Empty);
			if(newObject is GameObject) {
				GameObject go = newObject as GameObject;
				if(go!=null) {
					Component[] components = go.GetComponents<Component>();
					if(components.Length>0) {
						subResources = new List<Resource>(components.Length);
						for (int i = 0; i < components.Length; i++) {
							subResources.Add(new Resource(components[i]));
						}
					}
				}
			}
		}

		public string name;
		public string type;
		public List<Resource> subResources;
	}

	static ResourceCollector _collector;
	public static ResourceCollector collector {
		get {
			if(_collector==null) {
				// If no asset of this name and type is found in a Resources folder, this yields
				// null and the load is tried again on the next access.
				_collector = Resources.Load("resourceCollector", typeof(ResourceCollector)) as ResourceCollector;
			}
			return _collector;
		}
	}

	public List<Resource> resources;
}
