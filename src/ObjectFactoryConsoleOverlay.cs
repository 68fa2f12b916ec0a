/*
 * Declares the data the pool works with. It holds per-prototype settings such as the template,
 * owning factory, category index, prespawn and max count, the MaxCountBehaviour values that
 * SpawnBase branches on, and proxies that map one name to several prototype names.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

partial class ObjectFactory
{
	[Serializable]
	public class ObjectFactoryPrototype
	{
		public GameObject gameObject;
		public ObjectFactory objectFactory;
		/// <summary>
		/// Index into the owning factory's categories list; SpawnBase turns it into the category
		/// name.
		/// </summary>
		public int category = 0;

		public int prespawn;
		public ObjectFactoryPrespawnType prespawnType;

		public bool isPrefab;

		public string spawnMessage;
		public string recycleMessage;

		public int maxCount = 0;
		public MaxCountBehaviour maxCountBehaviour = MaxCountBehaviour.IgnoreMaxCount;
		[NonSerialized]
		public float lastSpawn = 0f;

		public Transform container;

		public ObjectFactoryPrototype(GameObject newGameObject)
		{
			gameObject = newGameObject;
		}

		public ObjectFactoryPrototype(GameObject newGameObject, int newCategory)
		{
			gameObject = newGameObject;
			category = newCategory;
		}

		// Return a name safe enough...?
		public string name
		{
			// Gives an empty string when the template is missing, so pool key lookups get a string
			// instead of null.
			get
			{
				if (gameObject != null)
					return gameObject.name;

				return String.Empty;
			}
		}
	}

	public enum MaxCountBehaviour
	{
		IgnoreMaxCount = 0,
		RecycleOldest = 1,
		RecycleYoungest = 2,
		StopSpawning = 3,
		/// <summary>
		/// Makes SpawnBase return an existing Spawned instance before it looks for a pooled one.
		/// </summary>
		Singleton = 1000
	}

	[Serializable]
	public class ObjectProxy
	{
		public string name;
		public List<ObjectProxyItem> factoryPrototypes;
		private float[] weights;

		/// <summary>
		/// A negative variant picks an item by weight, and the weight array is cached until the
		/// item count changes. Any other variant wraps around the list, so 3 items and variant 4
		/// give item 1.
		/// </summary>
		public string GetPrototype(int variant)
		{
			if(variant < 0)
			{
				if(weights == null || weights.Length != factoryPrototypes.Count)
				{
					weights = factoryPrototypes.ConvertAll(p => p.weight).ToArray();
				}

				return factoryPrototypes[bbMath.WeightedRandomNumber(weights)].prototypeName;
			}

			return factoryPrototypes[variant % factoryPrototypes.Count].prototypeName;
		}

		[Serializable]
		public class ObjectProxyItem
		{
			[ObjectFactoryPrototypeReference]
			public string prototypeName;
			[Range(0f, 1f)]
			public float weight = 1f;
		}
	}
}
