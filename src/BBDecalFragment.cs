/*
 * Builds a child mesh object for a parent decal from a set of triangles. CreateFragment makes the
 * object and parents it under the decal. BuildFragment makes sure a MeshFilter, a MeshRenderer and
 * a reusable mesh exist, has the parent fill the mesh, and copies lightmap settings from the first
 * triangle's source renderer. Every property forwards to the parent decal, so parent must be set
 * before any of them is read.
 */
using UnityEngine;

/// <summary>
/// Class is used for generating decal fragments.
/// </summary>
[AddComponentMenu("bbDecals/Internals (here be dragons)/Decal Fragment")]
public class BBDecalFragment : MonoBehaviour {
    #region Variables

    public BBDecalBase  parent;
    public MeshFilter   meshFilter;
    public MeshRenderer meshRenderer;
    public Mesh         decalMesh;

    private MaterialPropertyBlock materialProperty;

    #endregion
    #region Properties

    public BBDecalUVOperation   Uv1Operation     { get { return parent.Uv1Operation; } }
    public BBDecalUVOperation   Uv2Operation     { get { return parent.Uv2Operation; } }
    public bool                 UseLightmap      { get { return parent.UseLightmap; } }
    public BBDecalUVTransform   Uv1Transform     { get { return parent.Uv1Transform; } }
    public BBDecalUVTransform   Uv2Transform     { get { return parent.Uv2Transform; } }
    public BBDecalColourOperation ColourOperation { get { return parent.ColourOperation; } }
    public Color                Colour           { get { return parent.Colour; } }
    public BBDecalData          DecalData        { get { return parent.DecalData; } }
    public float                MaxAngle         { get { return parent.MaxAngle; } }
    public float                OffsetDistance   { get { return parent.OffsetDistance; } }
    public bool                 SmoothNormals    { get { return parent.SmoothNormals; } }
    public int                  LightmapIndex    { get { return parent.LightmapIndex; } }

    #endregion
    #region Methods

    public static BBDecalFragment CreateFragment(BBDecalBase parentDecal, BBDecalTriangle[] triangles) {
        GameObject fragmentObject = new GameObject("DecalFragment", typeof(BBDecalFragment));
        var result = fragmentObject.GetComponent<BBDecalFragment>();

        result.parent = parentDecal;

        // An identity local transform makes the fragment share the parent decal's space exactly.
        result.transform.parent = parentDecal.transform;
        result.transform.localPosition = Vector3.zero;
        result.transform.localRotation = Quaternion.identity;
        result.transform.localScale = Vector3.one;

        // The new object starts with only a transform and this component. BuildFragment adds the
        // MeshRenderer, so the Renderer lookup on the next line finds one only after this call.
        result.BuildFragment(triangles);

        result.GetComponent<Renderer>().sharedMaterial = parentDecal.GetComponent<Renderer>().sharedMaterial;

        return result;
    }

    protected void BuildFragment(BBDecalTriangle[] tris) {
        VerifyComponents();

        // With no triangles the filter is left with no mesh. decalMesh has already been cleared by
        // VerifyComponents.
        if(tris == null) {
            meshFilter.sharedMesh = null;
            return;
        }

        Validate();

        parent.BuildMeshFromTriangles(decalMesh, tris);

        var rndr = GetComponent<Renderer>();
        // Lightmap index and scale-offset come from the first triangle only, so tris must hold at
        // least one triangle with a source renderer.
        rndr.lightmapIndex       = tris[0].sourceRenderer.lightmapIndex;
        rndr.lightmapScaleOffset = tris[0].sourceRenderer.lightmapScaleOffset;

        meshFilter.sharedMesh = decalMesh;

        // DontSave keeps the generated renderer and filter out of saved scenes.
        GetComponent<Renderer>().hideFlags = HideFlags.DontSave;
        meshFilter.hideFlags               = HideFlags.DontSave;
    }

    void VerifyComponents() {
        if(meshFilter == null) {
            meshFilter = GetComponent<MeshFilter>();

            if(meshFilter == null) {
                meshFilter = gameObject.AddComponent<MeshFilter>();
            }
        }

        if(meshRenderer == null) {
            meshRenderer = GetComponent<MeshRenderer>();

            if(meshRenderer == null) {
                meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }
        }

        // Each fragment creates its mesh once, named with the instance ID. It is then reused and
        // cleared on every build.
        if(decalMesh == null) {
            decalMesh = new Mesh();
            decalMesh.name = "DecalMesh" + GetInstanceID().ToString();
        }

        decalMesh.Clear();
    }

    void Validate() {
        if(DecalData != null) {
            // The property block supplies the atlas texture to each renderer on its own, so
            // fragments can share one material. Nothing is applied when DecalData is null.
            GetComponent<Renderer>().SetPropertyBlock(DecalData.materialProperty);
        }
    }

    #endregion
}
