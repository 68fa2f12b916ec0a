/*
 * Collects the batchable decal components under this object, merges their objects into static
 * batches rooted here when play starts, and then disables each decal component.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("bbDecals/Decal Utilities/Decal Batch")]
public class BBDecalBatch : MonoBehaviour {
    #region Properties

    /// <summary>
    /// Inactive children are included because of the true argument, and only decals whose Batchable
    /// flag is set are kept. A new array is built on every read.
    /// </summary>
    public BBDecalBase[] Decals { get { var batchable = new List<BBDecalBase>(GetComponentsInChildren<BBDecalBase>(true)); batchable.RemoveAll(s=>!s.Batchable); return batchable.ToArray(); } }
    
    public GameObject[] DecalObjects { get { var 
    
        decals = Decals; var result = new GameObject[decals.Length];
    
                 for (int i = 0; i < decals.Length; i++)
                     
                     result[i] = decals[i].gameObject;

                 return result;
                     
                 }
             }

    #endregion
    #region Methods

    void Batch() {
        // Static batching merges the meshes of the listed objects under this object as root. The
        // decal components are disabled only after that.
        StaticBatchingUtility.Combine(DecalObjects, gameObject);
        foreach(var decal in Decals)
            decal.enabled = false;
    }

    #endregion
    #region MonoBehaviour Methods

    void Start() {
        Batch();
    }
    #endregion
}
