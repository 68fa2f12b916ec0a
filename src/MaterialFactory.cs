/*
 * Keeps a static registry of enabled MaterialFactory components and looks up materials by name
 * across all of them. OnEnable and OnDisable add or remove the instance and mark the combined list
 * dirty. GlobalMaterials rebuilds that list lazily on the next access. Fetch prunes null entries
 * from the cached list, returns the first material whose name matches, and logs a warning when
 * none does.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialFactory : MonoBehaviour 
{
    /// <summary>
    /// Shared by every instance and kept in enable order, which decides which factory wins when
    /// names repeat.
    /// </summary>
    protected                   static  List<MaterialFactory>   factories;
    private                     static  bool                    dirty;

    protected                   static  List<Material>  _globalMaterials;
    public                              List<Material>  materials;

    public static  List<Material>  GlobalMaterials
    {
        get
        {
            // The combined list is rebuilt when empty or after any factory enables or disables.
            // The existing list is cleared before AddRange, so only enabled factories contribute;
            // Find returns the first match.
            if ((_globalMaterials == null) || (_globalMaterials.Count == 0) || dirty)
            {
                if (_globalMaterials == null)
                {
                    _globalMaterials = new List<Material>();
                }
                _globalMaterials.Clear();

                if (factories != null)
                {
                    for (int i = 0; i < factories.Count; i++)
                    {
                        _globalMaterials.AddRange(factories[i].materials);
                    }
                }
                
                dirty = false;
            }
            
            return _globalMaterials;
        }
    }
    
    public static  Material    Fetch(string name)
    {
        // Only the cached combined list is pruned; Unity's overloaded == treats destroyed
        // materials as null. If the prune empties the list, the next access rebuilds it from the
        // factories.
        GlobalMaterials.RemoveAll(m => (m == null));
        Material    material    = GlobalMaterials.Find(m => (m.name == name));

        if (material == null)
        {
            Debug.LogWarning(string.Format("'{0}' not found in any MaterialFactories", name));
        }
        return  material;
    }
    
    void OnEnable()
    {
        if (factories == null)
        {
            factories = new List<MaterialFactory>();
        }

        // The Contains guard keeps one instance from being registered twice on repeated enables.
        if (!factories.Contains(this))
        {
            factories.Add(this);
            dirty = true;
        }
    }

    void OnDisable()
    {
        if (factories == null)
        {
            return;
        }

        if (factories.Contains(this))
        {
            // The list is marked dirty so that this factory's materials drop out at the next
            // rebuild.
            factories.RemoveAll((f) => (f == this));
            dirty = true;
        }
    }
}
