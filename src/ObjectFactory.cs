/*
 * Pools Unity GameObjects by keeping a static registry of ObjectFactory components, each with its
 * own prototype and pool dictionaries keyed by the template GameObject's name. The static
 * Prototypes and Pool properties merge those per-factory dictionaries into lazily rebuilt caches
 * that Dirty() discards, and most changes call Dirty() so the next read rebuilds them. A spawn
 * request goes from Prefetch through the SpawnBase overloads, which resolve proxies and names to a
 * prototype and then reuse a pooled instance, cold-spawn a new one or apply the max-count
 * behaviour. Recycling hands spawned instances to ObjectFactoryInstance.Recycle, either at once or
 * after a delay run as a coroutine on the first registered factory.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("DorreFen Toolkit/Factories/Object Factory")]
#region Init
[Symbol("BB_OBJECTFACTORY")]
public partial class ObjectFactory : MonoBehaviour
{
	/// <summary>
	/// Registry of live factories in registration order. Index 0 hosts timed-recycle coroutines,
	/// receives prototypes added at runtime and decides IsDebug.
	/// </summary>
	public static List<ObjectFactory> objectFactories;
	/// <summary>
	/// Merged caches built from every registered factory. Null means stale, and the getters rebuild
	/// them on the next access.
	/// </summary>
	private static Dictionary<string, ObjectFactoryPrototype> _prototypes;
	private static Dictionary<string, List<ObjectFactoryInstance>> _pool;
	/// <summary>
	/// Counter that gives each timed recycle a unique, increasing number; timedRecyclers maps an
	/// object to the number of its newest request.
	/// </summary>
	private static int timedRecycleLicense = 0;
	private static Dictionary<GameObject, int> timedRecyclers;
	/// <summary>
	/// Proxies gathered in every factory's Awake, searched by name before ordinary prototypes.
	/// </summary>
	private static List<ObjectProxy> proxies;
	private static int index;

	public List<ObjectFactoryPrototype> factoryPrototypes;
	public List<string> categories;
	public List<ObjectProxy> objectProxies;
	public bool debug;

	/// <summary>
	/// Per-factory dictionaries filled in Awake, keyed by the template GameObject's name. The
	/// static caches hold these same List references, so instances added to a list here also appear
	/// through Pool.
	/// </summary>
	private Dictionary<string, ObjectFactoryPrototype> prototypes;
	private Dictionary<string, List<ObjectFactoryInstance>> pool;

	public ObjectFactory()
	{

	}

	/// <summary>
	/// Set in OnApplicationQuit, after which Validate returns false at once and never creates a
	/// dynamic factory.
	/// </summary>
	private static bool appClosing = false;
	/// <summary>
	/// Gets a value to tell whether the application is quitting.
	/// This can be used in OnDestroy calls, and can be used to determine whether the ObjectFactory is being destroyed or not.
	/// </summary>
	public static bool AppClosing
	{
		get { return appClosing; }
	}

	/// <summary>
	/// Gets a value to tell whether the Object Factory has a reference to another Factory that is in Debug mode.
	/// </summary>
	/// <value><c>true</c> if there's any ObjectFactory in debug mode; otherwise, <c>false</c>.</value>
	public static bool IsDebug
	{
		get
		{
			// Only the first registered factory's debug flag counts.
			return
				objectFactories != null &&
					objectFactories.Count > 0 &&
					objectFactories[0].debug;
		}
	}

	/// <summary>
	/// Gets the Object Factory options associated with any Spawn(x) call below.
	/// </summary>
	/// <value>The ObjectFactory options.</value>
	[Obsolete("Object Factory options are obsolete, use ObjectFactory.Spawn (x).{Option}")]
	public static ObjectFactorySpawnOptions Options
	{
		get
		{
			// Returns a fresh options object on each read; the factory keeps no reference to it.
			return new ObjectFactorySpawnOptions();
		}
	}


	/// <summary>
	/// Adds the factory to the Factory register.
	/// </summary>
	/// <param name="objectFactory">Object factory.</param>
	public static void AddFactory(ObjectFactory objectFactory)
	{
		if(objectFactories == null)
		{
			objectFactories = new List<ObjectFactory>();
		}

		if(objectFactory != null)
		{
			// The Contains check keeps a factory from being listed twice, since Awake and OnEnable
			// both register it.
			if(!objectFactories.Contains(objectFactory))
			{
				objectFactories.Add(objectFactory);
				Dirty();
			}
		}
	}

	/// <summary>
	/// Removes the factory from the Factory register.
	/// </summary>
	/// <param name="objectFactory">Object factory.</param>
	public static void RemoveFactory(ObjectFactory objectFactory)
	{
		if(objectFactories != null)
		{
			// Unity's overloaded == means a null argument also removes factories that have been
			// destroyed.
			objectFactories.RemoveAll(o => o == objectFactory);
			Dirty();
		}
	}

	/// <summary>
	/// Gets all the prototypes defined in all Object Factories.
	/// </summary>
	/// <value>All ObjectFactoryPrototypes accross all ObjectFactories in the Factory Register.</value>
	public static Dictionary<string, ObjectFactoryPrototype> Prototypes
	{
		get
		{
			// Rebuilt only when Dirty has cleared it, so repeated reads between changes reuse the
			// same dictionary.
			if(_prototypes == null)
			{
				_prototypes = new Dictionary<string, ObjectFactoryPrototype>();

				if(objectFactories == null)
				{
					objectFactories = new List<ObjectFactory>();
				}

				// Unity's == treats destroyed factories as null, so they are dropped before their
				// dictionaries are read.
				objectFactories.RemoveAll(o => o == null);

				for(int i = 0; i < objectFactories.Count; i++)
				{
					foreach(KeyValuePair<string, ObjectFactoryPrototype> kvp in objectFactories[i].prototypes)
					{
						// On a name clash the earlier registered factory wins, and the later
						// prototype is left out of the cache.
						if(_prototypes.ContainsKey(kvp.Key))
						{
							Debug.LogWarning(string.Format("Duplicate prototype found {0}", kvp.Key));
						}
						else
						{
							// Back-reference that ColdSpawn and SpawnBase use to reach the owning
							// factory's pool and categories.
							kvp.Value.objectFactory = objectFactories[i];
							_prototypes.Add(kvp.Key, kvp.Value);
						}
					}
				}
			}
			return _prototypes;
		}
	}

	/// <summary>
	/// Gets all the pooled ObjectFactoryInstances from all Object Factories.
	/// </summary>
	/// <value>The pool.</value>
	public static Dictionary<string, List<ObjectFactoryInstance>> Pool
	{
		get
		{
			if(_pool == null)
			{
				_pool = new Dictionary<string, List<ObjectFactoryInstance>>();

				objectFactories.RemoveAll(o => o == null);

				for(int i = 0; i < objectFactories.Count; i++)
				{
					foreach(KeyValuePair<string, List<ObjectFactoryInstance>> kvp in objectFactories[i].pool)
					{
						// Same first-wins rule as Prototypes: a key already taken by an earlier
						// factory keeps that factory's list.
						if(_pool.ContainsKey(kvp.Key))
						{
							Debug.LogWarning(string.Format("Duplicate prototype found {0}", kvp.Key));
						}
						else
						{
							_pool.Add(kvp.Key, kvp.Value);
						}
					}
				}
			}
			return _pool;
		}
	}

	/// <summary>
	/// Destroys the Pool and Prototypes; all pooled instances in the Factory Register will be considered destroyed.
	/// </summary>
	public static void Dirty()
	{
		// Only the merged caches are cleared; the per-factory dictionaries and the instances stay
		// as they are, so the next read rebuilds from them.
		_pool = null;
		_prototypes = null;
	}
	#endregion

	#region MainMethods
	/// <summary>
	/// Set by OnDestroy and OnApplicationQuit and cleared in Awake; nothing in this class reads it.
	/// </summary>
	public bool Destroyed { get; set; }

	/// <summary>
	/// Loads an ObjectFactory asset from a Resources folder and registers an instantiated copy. It
	/// returns the loaded asset itself rather than that copy, or null when there is no such asset.
	/// </summary>
	public static ObjectFactory GetResourceFactory()
	{
		ObjectFactory factory = (Resources.Load("ObjectFactory", typeof(ObjectFactory)) as ObjectFactory);

		if(factory != null)
		{
			AddFactory(Instantiate(factory) as ObjectFactory);
		}

		return factory;
	}

	/// <summary>
	/// Ensures at least one factory is registered, trying the Resources asset first and otherwise
	/// creating an empty GameObject with the component. Returns false while quitting or when
	/// registration still failed.
	/// </summary>
	public static bool Validate()
	{
		if (appClosing)
			return false;

		if (objectFactories != null && objectFactories.Count > 0)
			return true;

		ObjectFactory resourceFactory = GetResourceFactory();

		if(resourceFactory == null)
		{
			GameObject dynamicFactory = new GameObject("ObjectFactory (Dynamic)");
			// AddComponent runs Awake at once on an active GameObject, and Awake already registers
			// the factory, so the AddFactory call below finds it present.
			resourceFactory = dynamicFactory.AddComponent<ObjectFactory>();

			AddFactory(resourceFactory);
		}

		if(objectFactories == null || objectFactories.Count == 0)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The category name is turned into an index separately for each factory, and a prototype
	/// matches when its category index equals it. FindIndex gives -1 when a factory lacks the name,
	/// so in that factory only prototypes with category -1 match.
	/// </summary>
	public static List<string> GetCategoryObjectNames(string categoryName)
	{
		List<string> result = new List<string>();

		int categoryNum = -1;

		foreach (ObjectFactory factory in objectFactories)
		{
			categoryNum = factory.categories.FindIndex(category => category == categoryName);

			foreach(KeyValuePair<string, ObjectFactoryPrototype> kvp in factory.prototypes)
			{
				if(kvp.Value.category == categoryNum)
				{
					result.Add(kvp.Key);
				}
			}
		}

		return result;
	}

	public static List<GameObject> GetCategoryObjects(string categoryName)
	{
		List<GameObject> result = new List<GameObject>();

		int categoryNum = -1;

		foreach(ObjectFactory factory in objectFactories)
		{
			categoryNum = factory.categories.FindIndex(category => category == categoryName);

			foreach(KeyValuePair<string, ObjectFactoryPrototype> kvp in factory.prototypes)
			{
				if(kvp.Value.category == categoryNum)
				{
					result.Add(kvp.Value.gameObject);
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Like GetCategoryObjects, but skips prototypes without a template and those whose root
	/// GameObject has no T component.
	/// </summary>
	public static List<T> GetCategoryObjects<T>(string categoryName) where T : Component
	{
		List<T> result = new List<T>();

		int categoryNum = -1;

		T component;

		foreach (ObjectFactory factory in objectFactories)
		{
			categoryNum = factory.categories.FindIndex(category => category == categoryName);

			foreach(KeyValuePair<string, ObjectFactoryPrototype> kvp in factory.prototypes)
			{
				if(kvp.Value.gameObject != null)
				{
					if(kvp.Value.category == categoryNum)
					{
						component = kvp.Value.gameObject.GetComponent<T>();

						if(component != null)
						{
							result.Add(component);
						}
					}
				}
			}
		}

		return result;
	}
	#endregion

	#region Static Methods
	/// <summary>
	/// GetComponentInChildren is called without includeInactive, so components on inactive objects,
	/// such as pooled instances, are not found.
	/// </summary>
	public static bool IsInstance(GameObject testObject)
	{
		return
			testObject.GetComponentInChildren<ObjectFactoryInstance>() != null;
	}

	/// <summary>
	/// Comparison for List.Sort that orders by timeOfBirth ascending, so the oldest instance ends
	/// at index 0. For example, births of 4.0 and 2.5 give a difference of 1.5 and a return of 1,
	/// which places b first.
	/// </summary>
	public static int SortByAge(ObjectFactoryInstance a, ObjectFactoryInstance b)
	{
		float ageDifference = a.timeOfBirth - b.timeOfBirth;

		if(ageDifference > 0)
		{
			return 1;
		}
		else if (ageDifference < 0)
		{
			return -1;
		}

		return 0;
	}

	/// <summary>
	/// Instantiates a new inactive copy of the named template, parents it under the prototype's
	/// container and adds it to its owning factory's pool as Pooled. Returns null for an unknown
	/// name. The Dirty call at the end makes the next cache read rebuild after every cold spawn.
	/// </summary>
	static ObjectFactoryInstance ColdSpawn(string prototypeName)
	{
		Dictionary<string, ObjectFactoryPrototype> prototypes = Prototypes;
		Dictionary<string, List<ObjectFactoryInstance>> pool = Pool;

		if (!prototypes.ContainsKey(prototypeName))
			return null;

		ObjectFactoryPrototype prototype = prototypes[prototypeName];

		GameObject obj = Instantiate(prototype.gameObject);
		ObjectFactoryInstance instance = obj.AddComponent<ObjectFactoryInstance>();
		obj.SetActive(false);

		instance.prototype = prototype;
		obj.transform.parent = prototype.container;
		obj.transform.position = Vector3.zero;

		// Creates the owner's pool entry when it is missing, so a prototype registered at runtime
		// gets a list on its first cold spawn.
		if(prototype.objectFactory.pool == null)
			prototype.objectFactory.pool = new Dictionary<string, List<ObjectFactoryInstance>>();

		if(!prototype.objectFactory.pool.ContainsKey(prototypeName))
			prototype.objectFactory.pool.Add(prototypeName, new List<ObjectFactoryInstance>());

		prototype.objectFactory.pool[prototypeName].Add(instance);

		// count is the size of this name's list in the merged cache, which is the owner's own list
		// when the cache already held the key. With one earlier instance it becomes 2.
		instance.count = pool[prototypeName].Count;
		instance.state = ObjectFactoryInstanceState.Pooled;
		instance.source = prototype.objectFactory;

		Dirty();

		return instance;
	}

	/// <summary>
	/// Chooses the instance for a prototype in this order: an existing Spawned one for Singleton,
	/// then the first Pooled entry, then a cold spawn while below maxCount or when the max count is
	/// ignored, and last the behaviour for a full pool. The chosen instance is deactivated,
	/// reparented to the container and given its category name.
	/// </summary>
	static ObjectFactoryInstance SpawnBase(ObjectFactoryPrototype prototype)
	{
		if (!Validate() && prototype == null)
			return null;

		Dictionary<string, List<ObjectFactoryInstance>> pool = Pool;
		ObjectFactoryInstance instance = null;

		// Ensures the key exists, so the Find and Count calls below have a list even before any
		// instance was made.
		if (!pool.ContainsKey(prototype.name))
			pool.Add(prototype.name, new List<ObjectFactoryInstance>());

		// If there's a max count behaviour of Singleton, only do this if there's no instance of this prototype...
		if(prototype.maxCountBehaviour == ObjectFactory.MaxCountBehaviour.Singleton)
		{
			instance = pool[prototype.name].Find(
				s =>
					s != null &&
					s.state == ObjectFactoryInstanceState.Spawned
			);

			if(instance != null)
			{
				return instance;
			}
		}
			

		instance = pool[prototype.name].Find(
			s => 
				s != null && 
				s.state == ObjectFactoryInstanceState.Pooled
			);

		if(instance == null)
		{
			// maxCount counts every instance in the list, spawned or pooled. With maxCount 3 and
			// three Spawned instances this is true; with the default of 0 it is true from the
			// start, so only IgnoreMaxCount can still cold-spawn.
			bool beyondMaxCount = prototype.maxCount <= pool[prototype.name].Count;

			if(!beyondMaxCount || prototype.maxCountBehaviour == MaxCountBehaviour.IgnoreMaxCount)
			{
				instance = ColdSpawn(prototype.name);
			}
			else if(beyondMaxCount)
			{
				if(prototype.maxCountBehaviour == ObjectFactory.MaxCountBehaviour.StopSpawning)
				{
					return null;
				}

				// Sorting reorders the shared pool list in place, oldest first, which also changes
				// which Pooled entry later Find calls return first.
				pool[prototype.name].Sort(SortByAge);

				if(prototype.maxCountBehaviour == ObjectFactory.MaxCountBehaviour.RecycleOldest)
				{
					// Takes an instance that may still be Spawned and hands it out again; Prefetch
					// then resets its transform.
					instance = pool[prototype.name][0];
				}
				else if(prototype.maxCountBehaviour == ObjectFactory.MaxCountBehaviour.RecycleYoungest)
				{
					instance = pool[prototype.name][pool[prototype.name].Count - 1];
				}
			}
		}

		// Reached when a full pool has a behaviour other than the two recycle ones, such as
		// Singleton, or when ColdSpawn found no prototype.
		if(instance == null)
		{
			return null;
		}

		instance.gameObject.SetActive(false);
		instance.transform.parent = prototype.container;
		// Stores the category as a name rather than an index, which is what RecycleAllInCategory
		// matches against.
		instance.category = prototype.objectFactory.categories[prototype.category];

		return instance;
	}

	/// <summary>
	/// Reuses a registered prototype whose template is this same GameObject; otherwise it adds a
	/// new prototype to the first factory under the object's name. Dictionary.Add throws if a
	/// different prototype already uses that name.
	/// </summary>
	static ObjectFactoryInstance SpawnBase(GameObject prototypeGameObject)
	{
		if (prototypeGameObject == null)
			return null;

		Dictionary<string, ObjectFactoryPrototype> prototypes = Prototypes;
		ObjectFactoryPrototype prototype = null;

		if (prototypes != null)
		{
			foreach (KeyValuePair<string, ObjectFactoryPrototype> kvp in prototypes)
			{
				if (kvp.Value.gameObject == prototypeGameObject)
				{
					return SpawnBase(kvp.Value);
				}
			}
		}

		prototype = new ObjectFactoryPrototype(prototypeGameObject);

		if (!Validate())
			return null;

		if (objectFactories[0].factoryPrototypes == null)
			objectFactories[0].factoryPrototypes = new List<ObjectFactoryPrototype>();

		objectFactories[0].factoryPrototypes.Add(prototype);
		objectFactories[0].prototypes.Add(prototypeGameObject.name, prototype);

		// After Dirty, the Prototypes rebuild inside ColdSpawn gives the new prototype its
		// objectFactory. Its container is null, so its instances are parented at the scene root.
		Dirty();

		return SpawnBase(prototype);
	}

	/// <summary>
	/// Proxies are checked before prototypes, so a proxy hides a prototype of the same name. The
	/// prototype name the proxy picks is passed back through this overload.
	/// </summary>
	static ObjectFactoryInstance SpawnBase(string prototypeName, int proxyVariant = -1)
	{
		if(proxies != null)
		{
			ObjectProxy proxy = proxies.Find(p => p.name == prototypeName);

			if(proxy != null)
			{
				return SpawnBase(proxy.GetPrototype(proxyVariant));
			}
		}

		// Returns null when no factory can be validated, when the name is in neither cache, or
		// when it is empty.
		if (!Validate() || 
			(!Pool.ContainsKey(prototypeName) && !Prototypes.ContainsKey(prototypeName) ||
			 string.IsNullOrEmpty(prototypeName)))
		{
			return null;
		}

		ObjectFactoryPrototype prototype = Prototypes[prototypeName];

		return SpawnBase(prototype);
	}

	/// <summary>
	/// Spawn entry point by name. It always returns a handler, which holds null when nothing could
	/// be spawned. variant picks a proxy item by index, and a negative value picks one at random by
	/// weight.
	/// </summary>
	public static ObjectFactorySpawnHandler Prefetch(string prototypeName, int variant = -1)
	{
		ObjectFactoryInstance factoryInstance = SpawnBase(prototypeName, variant);

		if(factoryInstance == null)
		{
			return new ObjectFactorySpawnHandler(prototypeName, null);
		}
		else
		{
			// Copies the template's transform so a reused instance does not keep the position,
			// rotation or scale it last had.
			factoryInstance.transform.position = factoryInstance.prototype.gameObject.transform.position;
			factoryInstance.transform.rotation = factoryInstance.prototype.gameObject.transform.rotation;
			factoryInstance.transform.localScale = factoryInstance.prototype.gameObject.transform.localScale;

			factoryInstance.Fetched();
		}
		
		return new ObjectFactorySpawnHandler(prototypeName, factoryInstance); 
	}

	/// <summary>
	/// Same as the name overload, but resolves through the template GameObject and may register it
	/// as a new prototype.
	/// </summary>
	public static ObjectFactorySpawnHandler Prefetch(GameObject prototypeGameObject)
	{
		if (prototypeGameObject == null)
		{
			return new ObjectFactorySpawnHandler("<< Object Factory Spawn with Null GameObject >>", null);
		}

		ObjectFactoryInstance factoryInstance = SpawnBase(prototypeGameObject);

		if(factoryInstance == null)
		{
			return new ObjectFactorySpawnHandler(prototypeGameObject.name, null);
		}
		else
		{
			factoryInstance.transform.position = factoryInstance.prototype.gameObject.transform.position;
			factoryInstance.transform.rotation = factoryInstance.prototype.gameObject.transform.rotation;
			factoryInstance.transform.localScale = factoryInstance.prototype.gameObject.transform.localScale;

			factoryInstance.Fetched();
		}

		return new ObjectFactorySpawnHandler(prototypeGameObject.name, factoryInstance);
	}

	/// <summary>
	/// Forwards to the GameObject overload with the component's GameObject.
	/// </summary>
	public static ObjectFactorySpawnHandler Prefetch(Component prototypeComponent)
	{
		if (prototypeComponent == null)
		{
			return new ObjectFactorySpawnHandler("<< Object Factory Spawn with Null Component >>", null);
		}

		return Prefetch(prototypeComponent.gameObject);
	}

	/// <summary>
	/// Returns the template GameObject, not a pooled instance, or null for an unknown name.
	/// </summary>
	public static GameObject GetPrototype(string prototypeName)
	{
		Dictionary<string, ObjectFactoryPrototype> prototypes = Prototypes;

		if (prototypes != null && prototypes.ContainsKey(prototypeName))
		{
			return prototypes[prototypeName].gameObject;
		}
		
		return null;
	}

	/// <summary>
	/// Passes every instance listed under the name to Recycle, which acts only on Spawned ones, so
	/// instances already pooled stay as they are.
	/// </summary>
	public static int RecycleAll(string prototypeName)
	{
		Dictionary<string, List<ObjectFactoryInstance>> pool = Pool;

		if (pool == null)
			return 0;

		int recycledCount = 0;

		if (pool.ContainsKey(prototypeName))
		{
			foreach (ObjectFactoryInstance pooled in pool[prototypeName])
			{
				Recycle(pooled.gameObject);
				recycledCount++;
			}
			
			// Returns the list size, not recycledCount; the two match unless Recycle changes the list while
			// it is looped over.
			return pool[prototypeName].Count;
		}
		else
		{
			Debug.LogWarning(string.Format("'{0}' doesn't exist", prototypeName));
			return 0;
		}
	}

	/// <summary>
	/// Only factories that declare the category are searched, and instances are matched by the
	/// category name that SpawnBase stored. Returns how many instances were gathered, or logs a
	/// warning and returns 0 when no factory declares the category.
	/// </summary>
	public static int RecycleAllInCategory(string categoryName)
	{
		List<ObjectFactoryInstance> recycles = new List<ObjectFactoryInstance>();
		bool categoryExists = false;

		for(int i = 0; i < objectFactories.Count; i++)
		{
			if(objectFactories[i].pool == null)
			{
				continue;
			}

			int factoryCategoryIndex = objectFactories[i].categories.FindIndex(s => s == categoryName);

			if(factoryCategoryIndex < 0)
			{
				continue;
			}

			categoryExists = true;

			foreach(KeyValuePair<string, List<ObjectFactoryInstance>> kvp in objectFactories[i].pool)
			{
				recycles.AddRange(kvp.Value.FindAll(s => s.category == categoryName));
			}

			recycles.RemoveAll(categoryInstance => categoryInstance == null);

			foreach(ObjectFactoryInstance instance in recycles)
			{
				Recycle(instance.gameObject);
			}
		}

		if(!categoryExists)
		{
			Debug.LogWarning(string.Format("Category '{0}' does not exist", categoryName));
			return 0;
		}

		Dirty();
		return recycles.Count;
	}

	/// <summary>
	/// Recycles every listed instance across all factories.
	/// </summary>
	public static void RecycleAll()
	{
		Dictionary<string, List<ObjectFactoryInstance>> pool = Pool;

		if (pool == null)
			return;

		foreach (KeyValuePair<string, List<ObjectFactoryInstance>> kvp in pool)
		{
			// Unity's == treats destroyed instances as null, so this also drops entries whose
			// GameObject was destroyed outside the pool.
			kvp.Value.RemoveAll(f => f == null);
			foreach (ObjectFactoryInstance pooled in kvp.Value)
			{
				Recycle(pooled.gameObject);
			}
		}
	}

	/// <summary>
	/// The pending coroutine still waits out its time, but it then finds no entry and does nothing.
	/// </summary>
	public static void RemoveFromTimedRecycler(GameObject recycleObject)
	{
		if(timedRecyclers != null)
		{
			if(timedRecyclers.ContainsKey(recycleObject))
			{
				timedRecyclers.Remove(recycleObject);
			}
		}
	}

	/// <summary>
	/// Searches inactive children as well and passes only Spawned instances to
	/// ObjectFactoryInstance.Recycle, so recycling an object that is already pooled changes
	/// nothing.
	/// </summary>
	public static void Recycle(GameObject recycleObject)
	{
		if (recycleObject == null)
		{
			return;
		}

		ObjectFactoryInstance[] instances = recycleObject.GetComponentsInChildren<ObjectFactoryInstance>(true);

		if (instances.Length > 0)
		{
			for (int i = 0; i < instances.Length; i++)
			{
				if (instances[i].state == ObjectFactoryInstanceState.Spawned)
					instances[i].Recycle();
			}
		}
		else
		{
			// Not a factory instance, so destroy it...
			GameObject.Destroy(recycleObject);
		}
	}

	/// <summary>
	/// Validate runs first so that objectFactories[0] exists to host the coroutine; a time of zero
	/// or less recycles at once.
	/// </summary>
	public static void Recycle(GameObject recycleObject, float time)
	{
		Validate();

		if(time > 0f && recycleObject != null)
		{
			objectFactories[0].TimedRecycle(recycleObject, time);
		}
		else
		{
			Recycle(recycleObject);
		}
	}

	[Obsolete("Use CancelTimedRecycle() instead.")]
	public static void CancelRecycle(GameObject recycleObject)
	{
		CancelTimedRecycle(recycleObject);
	}


	public static void CancelTimedRecycle(GameObject recycleObject)
	{
		if(timedRecyclers != null)
		{
			if(timedRecyclers.ContainsKey(recycleObject))
			{
				timedRecyclers.Remove(recycleObject);
			}
		}
	}

	public static void Recycle(GameObject [] recycleObjects)
	{
		for(int i = 0; i < recycleObjects.Length; i++)
		{
			Recycle(recycleObjects[i]);
		}
	}

	public static void Recycle(List<GameObject> recycleObjects)
	{
		for(int i = 0; i < recycleObjects.Count; i++)
		{
			Recycle(recycleObjects[i]);
		}
	}

	/// <summary>
	/// Removes the instance from its source factory's pool list, so spawning and RecycleAll no
	/// longer find it; the GameObject itself is not touched.
	/// </summary>
	public static void Depool(ObjectFactoryInstance factoryInstance)
	{
		if (factoryInstance == null || factoryInstance.source == null)
			return;

		Dictionary<string, List<ObjectFactoryInstance>> pool = factoryInstance.source.pool;
		if (pool != null && pool.ContainsKey(factoryInstance.prototype.name))
		{
			if (pool[factoryInstance.prototype.name] != null)
			{
				factoryInstance.source.pool[factoryInstance.prototype.name].Remove(factoryInstance);
			}
			
		}
			
	}
	#endregion

	#region Initialization
	/// <summary>
	/// Flags quitting so that Validate stops creating a dynamic factory during shutdown.
	/// </summary>
	void OnApplicationQuit()
	{
		Destroyed = true;
		appClosing = true;
	}

	/// <summary>
	/// A disabled factory leaves the registry, so its prototypes drop out of the next cache
	/// rebuild.
	/// </summary>
	void OnDisable()
	{
		RemoveFactory(this);
	}

	void OnEnable()
	{
		AddFactory(this);
		Dirty();
	}

	void OnDestroy()
	{
		Destroyed = true;
		Dirty();
	}

	/// <summary>
	/// Registers the factory, builds the name-keyed prototype dictionary with a container child for
	/// each prototype, prespawns the requested number of instances and keeps proxies whose items
	/// name known prototypes. Registration must come before the prespawn loop, because ColdSpawn
	/// finds prototypes through the static registry.
	/// </summary>
	void Awake()
	{
		Destroyed = false;

		AddFactory(this);

		if (prototypes == null)
			prototypes = new Dictionary<string, ObjectFactoryPrototype>();

		if (factoryPrototypes == null)
			factoryPrototypes = new List<ObjectFactoryPrototype>();

		// Parse through all the prototypes that have been set up and disperse them into a new dictionary...
		foreach (ObjectFactoryPrototype prototype in factoryPrototypes)
		{
			// Templates that are missing, or share a name with an earlier entry, are skipped, so
			// the first one listed wins.
			if (prototype.gameObject == null || prototypes.ContainsKey(prototype.gameObject.name))
				continue;

			prototypes.Add(prototype.gameObject.name, prototype);
			if (prototype.container == null)
			{
				prototype.container = new GameObject("Container: " + prototype.gameObject.name).transform;
				prototype.container.parent = this.transform;
			}
		}

		// If we've not defined a pool, never mind, we'll define one - no biggie...
		if (pool == null)
			pool = new Dictionary<string, List<ObjectFactoryInstance>>();

		// Now we're going to iterate through our prototype dictionary, and develop an array of objects
		// in the pool according to the prespawn count for each prototype.
		foreach (KeyValuePair<string, ObjectFactoryPrototype> kvp in prototypes)
		{
			if (pool.ContainsKey(kvp.Key))
				continue;

			ObjectFactoryPrototype prototype = kvp.Value;
			pool.Add(kvp.Key, new List<ObjectFactoryInstance>());
			for (int i = 0; i < prototype.prespawn; i++)
			{
				ObjectFactoryInstance instance = ColdSpawn(prototype.gameObject.name);

				// With None the instance stays inactive in the pool. Any other type activates it,
				// and Initialize also records it for Start to recycle.
				if (prototype.prespawnType == ObjectFactoryPrespawnType.None)
					continue;

				instance.gameObject.SetActive(true);

				if(prototype.prespawnType == ObjectFactoryPrespawnType.Initialize)
				{
					if(initializedPrespawns == null)
						initializedPrespawns = new List<ObjectFactoryInstance>();

					initializedPrespawns.Add(instance);
				}
			}

			// Sets the template's own active state to isPrefab, so a template with isPrefab false
			// is deactivated.
			prototype.gameObject.SetActive(prototype.isPrefab);
		}

		if (proxies == null)
		{
			proxies = new List<ObjectProxy>();
		}

		if(objectProxies == null)
		{
			objectProxies = new List<ObjectProxy>();
		}

		foreach(ObjectProxy proxy in objectProxies)
		{
			// Drops proxy items that name prototypes this factory lacks, then proxies left with no
			// items, so each kept proxy has at least one item to pick.
			proxy.factoryPrototypes.RemoveAll(p => !prototypes.ContainsKey(p.prototypeName));
		}

		proxies.AddRange(objectProxies);
		proxies.RemoveAll(proxy => proxy.factoryPrototypes.Count == 0);

		Dirty();
	}

	List<ObjectFactoryInstance> initializedPrespawns;
	/// <summary>
	/// Waits one frame, so Initialize prespawns spend a frame active, then recycles them and
	/// releases the list.
	/// </summary>
	IEnumerator Start()
	{
		if(initializedPrespawns != null && initializedPrespawns.Count > 0)
		{
			yield return null;

			for(int i = 0; i < initializedPrespawns.Count; i++)
			{
				initializedPrespawns[i].Recycle();
			}

			initializedPrespawns = null;
		}
	}
	#endregion

	#region TimedRecycle
	void TimedRecycle(GameObject recycleObject, float time)
	{
		// The coroutine runs on this factory and stops if its GameObject is deactivated or
		// destroyed.
		StartCoroutine(TimedRecycleCoroutine(recycleObject, time));
	}

	/// <summary>
	/// Each request takes a new license and overwrites the object's entry, so only the latest
	/// request recycles. For example, Recycle(obj, 2) gets license 5 and Recycle(obj, 1) then gets
	/// 6. After one second 6 matches and obj is recycled; after two, the first coroutine sees 6,
	/// not 5, and does nothing. The entry stays in the dictionary after it fires.
	/// </summary>
	IEnumerator TimedRecycleCoroutine(GameObject recycleObject, float time)
	{
		if(timedRecyclers == null)
		{
			timedRecyclers = new Dictionary<GameObject, int>();
		}

		int recycleLicense = timedRecycleLicense++;

		if(timedRecyclers.ContainsKey(recycleObject))
		{
			timedRecyclers[recycleObject] = recycleLicense;
		}
		else
		{
			timedRecyclers.Add(recycleObject, recycleLicense);
		}

		yield return new WaitForSeconds(time);

		if(timedRecyclers.ContainsKey(recycleObject) && timedRecyclers[recycleObject] == recycleLicense)
		{
			Recycle(recycleObject);
		}
	}
	#endregion
}
