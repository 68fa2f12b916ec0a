/*
 * Marks an object as able to receive decals. Each enabled receiver sits in a shared static list,
 * holds the mesh that decals are built against, and keeps its attached decals so they can be
 * recalculated. Start takes the mesh from the MeshFilter, or, for a dynamic target, waits in a
 * coroutine until one appears. It then disables the component if there is still no mesh.
 * ExecuteInEditMode makes the registration run in the editor too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[AddComponentMenu("bbDecals/Decal Receivers/Simple")][ExecuteInEditMode]
public class BBDecalReceiver : MonoBehaviour {
    #region Statics

    /// <summary>
    /// Shared by all receivers. It stays null until the first OnEnable.
    /// </summary>
    private static List<BBDecalReceiver> receivers;

    #endregion
    #region Serialized Variables
    
    /// <summary>
    /// FormerlySerializedAs keeps values that were saved under the older field names.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("layers")]
    LayerMask           _layers;
    
    [FormerlySerializedAs("sharedMesh")]
    [SerializeField]
    Mesh                _sharedMesh;

    [SerializeField]
    [FormerlySerializedAs("targetIsDynamic")]
    bool                _targetIsDynamic = false;
    
    [SerializeField]
    [FormerlySerializedAs("decals")]
    List<BBDecalBase> _decals;

    #endregion
    #region Private Variables

    private MeshRenderer _meshRenderer;

    #endregion
    #region Properties

    public static List<BBDecalReceiver> Receivers {
        get { return receivers; }
    }

    public virtual LayerMask layers {
        get { return _layers; }
    }

    public virtual Mesh sharedMesh {
        get { return _sharedMesh; }
        set {
            _sharedMesh = value;
        }
    }

    public MeshRenderer meshRenderer {
        get {
            // Fetched again whenever the object's Renderer is not the cached one. The result is
            // null if that renderer is not a MeshRenderer.
            if(_meshRenderer == null || _meshRenderer != GetComponent<Renderer>()) {
                _meshRenderer = GetComponent<Renderer>() as MeshRenderer;
            }
            return _meshRenderer;
        }
    }
    #endregion
    #region MonoBehaviour Methods
    
    void OnEnable () {
        if(receivers == null) {
            receivers = new List<BBDecalReceiver>();
        }
        
        // Added without a duplicate check. OnDisable removes every entry for this receiver.
        receivers.Add(this);
    }
    
    void OnDisable () {
        if(receivers == null) return;
        
        receivers.RemoveAll(s=>s == this);
    }

    void Reset() {
        _layers = LayerMask.NameToLayer("Everything");
        Init();
    }
    
    IEnumerator Start () {
        // Setup runs only when no mesh was serialized. A mesh that is still missing afterwards
        // disables the component.
        if(_sharedMesh == null) {
            if(!_targetIsDynamic)
                Init();
            else
                yield return StartCoroutine(DynamicInit());

            if (_sharedMesh == null)
                enabled = false;
        }
    }
    #endregion
    #region Methods

    public void AddDecal(BBDecalBase decal) {
        if(_decals == null) {
            _decals = new List<BBDecalBase>();
        }
        
        // Destroyed decals are pruned before the duplicate check, so dead references do not build
        // up.
        _decals.RemoveAll(d => d == null);
        if(!_decals.Contains(decal)) {
            _decals.Add(decal);
        }
    }

    public void UpdateDecals() {
        if(_decals != null) {
            for(int i = 0; i < _decals.Count; i++) {
                _decals[i].CalculateDecal();
            }
        }
    }

    IEnumerator DynamicInit() {
        // Wait until the target has a mesh.
        MeshFilter filter = GetComponent<MeshFilter>();
        if(filter != null) {
            while(filter.sharedMesh == null) yield return null;
            _sharedMesh = filter.sharedMesh;
        }
        
        if(_decals != null) {
            _decals.RemoveAll(decal => decal == null);
            
            // Decals are recalculated only when a mesh was found. Null entries were removed first.
            if(_sharedMesh != null) {
                _decals.ForEach(delegate(BBDecalBase decal){
                    decal.CalculateDecal();
                });
            }
        } 
    }

    void Init() {
        MeshFilter filter = GetComponent<MeshFilter>();
        if(filter != null) {
            _sharedMesh = filter.sharedMesh;
        }
        
        if(_sharedMesh != null && _decals != null) {
            _decals.ForEach(delegate(BBDecalBase decal){
                decal.CalculateDecal();
            });
        }
    }
    
    public bool Test(BBDecalBase decal) {
        // Compares world-space bounding boxes, so overlap is coarse and not tested against the
        // mesh itself.
        return GetComponent<Renderer>().bounds.Intersects(decal.bounds);
    }
    #endregion
}
