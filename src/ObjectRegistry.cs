/*
 * Holds named groups of prefab variants in a ScriptableObject and spawns them by name from static
 * methods. The first enabled asset becomes the shared instance, and its register array is indexed
 * by name in a hashtable rebuilt lazily when its entry count no longer matches the array. Static
 * calls look up a register, pick a variant at random or by clamped index, and spawn it through
 * ObjectFactory; some overloads also place the object, push force and torque, or send the
 * register's variant message. Lookups find nothing until an instance has been enabled.
 */
using System.Collections.Generic;
using ZalmeLio;
using UnityEngine;

public class ObjectRegistry : ScriptableObject
{
	[System.Serializable]
	public class ObjectVariant
	{
		public GameObject gameObject;
		public int variantId;

		/// <summary>
		/// A variant id of -1 means the requested spawn index is sent with the variant message
		/// instead.
		/// </summary>
		public ObjectVariant(GameObject argGameObject)
		{
			gameObject = argGameObject;
			variantId = -1;
		}
	}
	
	[System.Serializable]
	public class ObjectRegister
	{
		public string name;
		public ObjectVariant[] variants;

		public GameObject[] gameObjects;
		public int[] variantIds;
		public string variantMessage;

		[System.NonSerialized] public bool expanded;

		public ObjectRegister(string argName)
		{
			name = argName;
			variants = null;
		}
		
		public ObjectVariant GetObject()
		{
			if (variants == null || variants.Length == 0)
			{
				return null;
			}
			
			// Random.Range with int bounds excludes the maximum, so every index from 0 to Length −
			// 1 can be chosen.
			return variants[Random.Range(0, variants.Length)];
		}

		public ObjectVariant GetObject(int argVariant)
		{
			if (variants == null || variants.Length == 0)
			{
				return null;
			}
			
			// Out-of-range requests are clamped rather than rejected: with three variants, 5 picks
			// index 2 and −1 picks index 0.
			int i = Mathf.Clamp(argVariant, 0, variants.Length - 1);
			return variants[i];
		}

        public int GetObjectVariants()
        {
            if (variants == null)
            {
                return 0;
            }

            return variants.Length;
        }

        public List<string> GetObjectVariantNames()
        {
            if (variants == null)
            {
                return new List<string>();
            }
            
            List<string> v = new List<string>();
            for (int i = 0; i < variants.Length; i++)
            {
                // Names come from the prefabs in array order, so each name's position matches the
                // index GetObject(int) accepts.
                v.Add(variants[i].gameObject.name);
            }

            return v;
        }
    }
	
	private static ObjectRegistry _instance;
	public ObjectRegister[] registers;

	private System.Collections.Hashtable _registers;

	/// <summary>
	/// Refreshes the name table before each lookup; a missing name is logged and the hashtable
	/// indexer then yields null.
	/// </summary>
	private static ObjectRegister FindRegister(string argName)
    {
        if (_instance != null && _instance.registers != null)
        {
            _instance.HashRegister();

            if (!_instance._registers.Contains(argName))
            {
	            Debug.Log(argName + " does not exist in the object registry");
            }
            
            return (ObjectRegister) _instance._registers[argName];
        }

        return null;
    }

    ///<summary> This function will return how many variants a register has </summary>
    public static int GetVariantCount(string argName)
    {
        ObjectRegister o = FindRegister(argName);
        if (o != null && o.variants != null)
        {
            return o.GetObjectVariants();
        }

        return 0;
    }
    
    
    public static List<string> GetVariantNames(string argName)
    {
        ObjectRegister o = FindRegister(argName);
        if (o != null && o.variants != null)
        {
            return o.GetObjectVariantNames();
        }

        return new List<string>();
    }

	public static GameObject Spawn(string argName)
    {
        ObjectRegister o = FindRegister(argName);
        if (o != null && o.variants != null)
        {
	        GameObject go = o.GetObject().gameObject;
            // The chosen variant reaches ObjectFactory only through its prefab name.
            return ObjectFactory.Prefetch(go.gameObject.name).Spawn().gameObject;
        }
        
        return null;
    }
	
	public static GameObject GetPrefab(string argName, int argVariant)
	{
		ObjectRegister o = FindRegister(argName);
		if (o != null && o.variants != null)
		{
			ObjectVariant v = o.GetObject(argVariant);
			return v.gameObject;
		}

		return null;
	}

    public static GameObject Spawn(string argName, int argVariant)
    {
        ObjectRegister o = FindRegister(argName);
        if (o != null && o.variants != null)
        {
	        ObjectVariant v = o.GetObject(argVariant);
	        
	        GameObject go = null;
	        // In play mode spawning goes through ObjectFactory; outside play mode the prefab is
	        // instantiated directly.
	        if (Application.isPlaying)
	        {		        
		        go = ObjectFactory.Prefetch(v.gameObject.gameObject.name).Spawn().gameObject;
	        }
	        else
	        {
		        go = Instantiate(v.gameObject);
		        
	        }
	        
	        if (o.variantMessage != string.Empty)
	        {
		        // The message carries the variant's own id when it is 0 or more, otherwise the
		        // requested index as passed, before clamping: a request of 5 with three variants
		        // spawns index 2 but sends 5.
		        bbMessageUtility.Send(go, o.variantMessage, v.variantId < 0 ? argVariant : v.variantId);
	        }
	        
	        go.SetActive(true);
	        
	        return go;
        }
        
        return null;
    }

    public static GameObject Spawn(string argName, int argVariant, Vector3 position)
    {
        ObjectRegister o = FindRegister(argName);
        if (o != null && o.variants != null)
        {
	        ObjectVariant v = o.GetObject(argVariant);
	        // This overload takes rotation from the prefab's own transform and, unlike the
	        // two-argument form, never calls SetActive.
	        GameObject go = ObjectFactory.Prefetch(v.gameObject.gameObject.name).Position(position).Rotation(v.gameObject.transform.rotation).Spawn().gameObject;

	        if (o.variantMessage != string.Empty)
	        {
		        bbMessageUtility.Send(go, o.variantMessage, v.variantId < 0 ? argVariant : v.variantId);
	        }
	        
	        return go;
        }
        
        return null;
    }

    public static GameObject Spawn(string argName, Vector3 argPosition)
    {
        ObjectRegister o = FindRegister(argName);
        if (o != null && o.variants != null)
        {
	        GameObject go = o.GetObject().gameObject;
            return ObjectFactory.Prefetch(go.gameObject.name).Position(argPosition).Rotation(go.transform.rotation).Spawn().gameObject;
        }
        
        return null;
    }
    
    public static GameObject Spawn(string argName, Vector3 argPosition, Quaternion argRotation)
    {
        ObjectRegister o = FindRegister(argName);
        if (o != null && o.variants != null)
        {
            // Random variant at the caller's pose; neither this overload nor the force and torque
            // overloads send a variant message.
            return ObjectFactory.Prefetch(o.GetObject().gameObject.name).Position(argPosition).Rotation(argRotation).Spawn().gameObject;
        }
        
        return null;
    }
    
    public static GameObject Spawn(string argName, Vector3 argPosition, Quaternion argRotation, Vector3 argForce)
    {
        ObjectRegister o = FindRegister(argName);
        if (o != null && o.variants != null)
        {
            GameObject go = ObjectFactory.Prefetch(o.GetObject().gameObject.name).Position(argPosition).Rotation(argRotation).Spawn().gameObject;
            // Force and torque are applied only when the spawned root has a Rigidbody; otherwise
            // they are dropped.
            if (go.GetComponent<Rigidbody>() != null)
            {
                go.GetComponent<Rigidbody>().AddForce(argForce);
            }
            return go;
        }
        
        return null;
    }
    
    public static GameObject Spawn(string argName, Vector3 argPosition, Quaternion argRotation, Vector3 argForce, Vector3 argTorque)
    {
        ObjectRegister o = FindRegister(argName);
        if (o != null && o.variants != null)
        {
            GameObject go = ObjectFactory.Prefetch(o.GetObject().gameObject.name).Position(argPosition).Rotation(argRotation).Spawn().gameObject;
            if (go.GetComponent<Rigidbody>() != null)
            {
                go.GetComponent<Rigidbody>().AddForce(argForce);
                go.GetComponent<Rigidbody>().AddTorque(argTorque);
            }
            return go;
        }
        
        return null;
    }
    
    /// <summary>
    /// Instantiates every variant of every register once and destroys each copy after 0.1 seconds,
    /// warning for empty slots; it needs an enabled instance.
    /// </summary>
    public static void Precache()
    {
        foreach (ObjectRegister register in _instance.registers)
        {
            foreach (ObjectVariant variant in register.variants)
            {
	            if (variant.gameObject == null)
	            {
		            Debug.LogWarning(register.name + " has null gameObjects, consider deletion", _instance);
	            }
	            else
	            {
		            GameObject gameObject = Instantiate(variant.gameObject);
		            Destroy(gameObject, 0.1f);
	            }
            }
        }
    }

    private void OnEnable ()
    {
        // Only the first asset enabled becomes the shared instance; later ones still build their
        // own tables but the static methods never consult them.
        if (_instance  == null)
        {
            _instance = this;
        }
        HashRegister();
    }
    
    /// <summary>
    /// Exits early when the table already exists with the same count as the array, or when
    /// there are no registers.
    /// </summary>
    private void HashRegister()
    {
        // Only the count is compared, so the table is rebuilt when entries are added or removed
        // but kept when names change within an array of the same length.
        if (registers == null || _registers != null && _registers.Count == registers.Length)
        {
            return;
        }
        
        //Hash all the objects
        _registers = new System.Collections.Hashtable();
        foreach (ObjectRegister register in registers)
        {
	        // Duplicate names keep the first register and ignore the rest.
	        if (_registers.Contains(register.name))
	        {
		        continue;
	        }
            _registers.Add(register.name, register);
        }
    }
}
