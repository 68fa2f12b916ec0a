/*
 * Projects a decal onto receiver meshes and keeps the resulting mesh in step with its settings and
 * transform. FindTargetMeshes collects BBDecalReceiver instances whose layers overlap affectLayers
 * and whose Test accepts this decal. CalculateDecal then passes the geometry work to the virtual
 * CalculateLocalDecal, and the class offers protected helpers for it: DecalTrianglesFromMesh,
 * ProcessLightmappedDecal, WeldAndOffset and SolveTangents. The update delegate, chosen by
 * ValidateUpdateType from the update interval, is the shared switch. When it holds CalculateDecal,
 * property setters rebuild at once and Update rebuilds whenever the transform differs from lastTm.
 */
#pragma warning disable 0618,0168

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Rendering;

[AddComponentMenu("bbDecals/Internals (here be dragons)/Decal Base")]
[ExecuteInEditMode()]
public class BBDecalBase : MonoBehaviour {
    /// <summary>
    /// Receives a triangle's normal and centre in the decal's local space; returning true drops
    /// that triangle in DecalTrianglesFromMesh.
    /// </summary>
    public delegate bool BBFaceFilter(Vector3 normal, Vector3 center);

    /// <summary>
    /// Used as a squared-distance threshold by Approximately, so points closer than about 0.00316
    /// units count as equal.
    /// </summary>
    public const float epsilon = 0.00001f;

    /// <summary>
    /// Receivers this decal is built on; entries can become null when a receiver is destroyed, so
    /// several methods prune nulls before use.
    /// </summary>
    public List<BBDecalReceiver> targetMeshes;

    public BBDecalFindTargetMeshes findTargetMeshesMethod;

    public LayerMask affectLayers;

    [SerializeField]
    protected BBDecalUVOperation uv1Operation;

    [SerializeField]
    protected BBDecalUVOperation uv2Operation = BBDecalUVOperation.UseReceiverUV1;

    [SerializeField]
    protected BBDecalUVTransform uv1Transform;

    [SerializeField]
    protected BBDecalUVTransform uv2Transform;

    [SerializeField]
    protected BBDecalColourOperation colourOperation;

    [SerializeField]
    protected Color colour = Color.white;

    [SerializeField]
    protected BBDecalData decalData;

    private MaterialPropertyBlock materialProperty;

    [SerializeField]
    protected float fadeAtMaxAngle;

    [SerializeField]
    protected float maxAngle = 88;

    [SerializeField]
    protected float offsetDistance = 0.001f;

    [SerializeField]
    protected bool smoothNormals = true;

    [SerializeField]
    protected bool useLightmap = true;

    [SerializeField]
    protected int lightmapIndex;

    /// <summary>
    /// Child fragment objects that carry triangles lit by lightmaps other than the first
    /// renderer's; rebuilt on every ProcessLightmappedDecal call.
    /// </summary>
    protected List<BBDecalFragment> fragments;

    protected Mesh decalMesh;

    protected MeshFilter meshFilter;

    protected MeshRenderer meshRenderer;

    /// <summary>
    /// World matrix at the last rebuild; UpdateDecalStep compares against it to detect movement.
    /// </summary>
    protected Matrix4x4 lastTm;

    [SerializeField]
    private BBDecalUpdateInterval decalUpdateType = BBDecalUpdateInterval.OnStart;

    public BBDecalUVOperation Uv1Operation {
        get { return this.uv1Operation; }
        set {
            this.uv1Operation = value;
            this.Validate();
        }
    }

    public BBDecalUVOperation Uv2Operation {
        get {
            // When lightmapping is on, the second UV channel is forced to the receiver's second
            // UVs regardless of the stored setting.
            if (this.UseLightmap) { return BBDecalUVOperation.UseReceiverUV2; }
            else {
                return this.uv2Operation;
            }
        }
        set {
            this.uv2Operation = value;
            this.Validate();
        }
    }

    public bool UseLightmap {
        get { return this.useLightmap; }
        set {
            this.useLightmap = value;
            if (this.update != null) {
                this.update();
            }
        }
    }

    public BBDecalUVTransform Uv1Transform {
        get { return this.uv1Transform; }
        set {
            this.uv1Transform = value;
            this.Validate();
        }
    }

    public BBDecalUVTransform Uv2Transform {
        get { return this.uv2Transform; }
        set {
            this.uv2Transform = value;
            this.Validate();
        }
    }

    public BBDecalColourOperation ColourOperation {
        get { return this.colourOperation; }
        set {
            this.colourOperation = value;
            this.Validate();
        }
    }

    public Color Colour {
        get { return this.colour; }
        set {
            this.colour = value;
            this.UpdateColour();
        }
    }

    public BBDecalData DecalData {
        get { return this.decalData; }
        set {
            this.decalData = value;
            this.Validate();
        }
    }

    public Vector2 CenterOffset {
        get {
            if (this.DecalData != null) {
                return this.DecalData.centerOffset;
            }
            // Vector3.zero converts implicitly to Vector2.zero here.
            return Vector3.zero;
        }
    }

    public float MaxAngle {
        get { return this.maxAngle; }
        set {
            // Clamped to [-180, 180], so setting 200 stores 180; the sign also flips the face
            // normal used for filtering in DecalTrianglesFromMesh.
            this.maxAngle = Mathf.Clamp(value, -180, 180);
            if (this.update != null) {
                this.update();
            }
        }
    }

    public float FadeAtMaxAngle {
        get { return this.fadeAtMaxAngle; }
        set {
            // Negative values are raised to 0.
            this.fadeAtMaxAngle = Mathf.Max(0, value);
            if (this.update != null) {
                this.update();
            }
        }
    }

    public float OffsetDistance {
        get { return this.offsetDistance; }
        set {
            this.offsetDistance = value;
            if (this.update != null) {
                this.update();
            }
        }
    }

    public bool SmoothNormals {
        get { return this.smoothNormals; }
        set {
            this.smoothNormals = value;
            if (this.update != null) {
                this.update();
            }
        }
    }

    public int LightmapIndex {
        get { return this.lightmapIndex; }
        set {
            this.lightmapIndex = value;
            if (this.update != null) {
                this.update();
            }
        }
    }

    public virtual bool IsDirty {
        // The base class reports dirty unconditionally; subclasses can narrow this.
        get { return true; }
    }

    public virtual Bounds bounds {
        // Default is a unit cube at the decal's position; subclasses override with their real
        // extent.
        get { return new Bounds(this.transform.position, Vector3.one); }
    }

    public bool Batchable {
        get {
            if (this.meshFilter == null) {
                this.meshFilter = this.GetComponent<MeshFilter>();
            }
            // Batching needs a shared mesh that has both vertices and a first UV channel.
            return (this.meshFilter != null && this.meshFilter.sharedMesh != null
                && this.meshFilter.sharedMesh.vertexCount > 0 && this.meshFilter.sharedMesh.uv.Length > 0);
        }
    }

    public Mesh DecalMesh {
        get { return this.decalMesh; }
    }

    public BBDecalUpdateInterval DecalUpdateType {
        get { return this.decalUpdateType; }
        set {
            this.decalUpdateType = value;
            this.ValidateUpdateType();
            if (this.update != null) {
                this.update();
            }
        }
    }

    public static bool Approximately(Vector3 a, Vector3 b) {
        float dx = a.x - b.x;
        float dy = a.y - b.y;
        float dz = a.z - b.z;

        // Compares squared distance to epsilon: a=(0,0,0), b=(0.003,0,0) gives 0.000009, which
        // counts as equal, while 0.004 gives 0.000016, which does not.
        return (dx * dx) + (dy * dy) + (dz * dz) < BBDecalBase.epsilon;
    }

    public static void CalculateAll() {
        BBDecalBase[] decals = UnityEngine.Object.FindObjectsOfType(typeof(BBDecalBase)) as BBDecalBase[];
        foreach (var decal in decals) {
            // Changing one element makes lastTm differ from any real transform, so each decal
            // whose update delegate is set rebuilds on its next Update.
            decal.lastTm.m00++;
        }
    }

    /// <summary>
    /// Groups triangles by their source renderer, keeping the order in which each renderer first
    /// appears: renderers A, B, A give [[A, A], [B]].
    /// </summary>
    public static List<List<BBDecalTriangle>> SplitTrianglesBySourceRenderer(BBDecalTriangle[] triangles) {
        List<List<BBDecalTriangle>> result = new List<List<BBDecalTriangle>>();
        List<BBDecalTriangle> remaining = new List<BBDecalTriangle>(triangles);

        while (remaining.Count > 0) {
            MeshRenderer refRenderer = remaining[0].sourceRenderer;
            // The first remaining triangle's renderer defines the next group; removing every match
            // guarantees the loop shrinks and ends.
            var matchList = remaining.FindAll((s) => s.sourceRenderer == refRenderer);

            result.Add(matchList);
            remaining.RemoveAll((s) => s.sourceRenderer == refRenderer);

        }

        return result;
    }

    /// <summary>
    /// Converts the listed triangles of a receiver mesh into decal-space triangles, skipping those
    /// the filter rejects.
    /// </summary>
    protected BBDecalTriangle[] DecalTrianglesFromMesh(Transform targetTransform, Mesh mesh, int[] tris, BBFaceFilter filterFaces) {
        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Vector4[] tangents = mesh.tangents;
        Vector2[] uv = mesh.uv;
        Vector2[] uv2 = mesh.uv2;
        Color[] colours = mesh.colors;

        // Missing UV or colour channels are replaced with zero-filled arrays of full length, so
        // indexing by vertex never goes out of range.
        if (uv.Length != vertices.Length) { uv = new Vector2[vertices.Length]; }
        if (uv2.Length != vertices.Length) { uv2 = new Vector2[vertices.Length]; }
        if (colours.Length != vertices.Length) { colours = new Color[vertices.Length]; }

        // Unaligned normals and tangents are logged and, like the channels above, replaced with
        // zero-filled arrays of full length.
        if (normals.Length != vertices.Length) { Debug.LogWarningFormat("Normals array unaligned, got: {0} need {1}", normals.Length, vertices.Length); normals = new Vector3[vertices.Length]; }
        if (tangents.Length != vertices.Length) { Debug.LogWarningFormat("Tangents array unaligned, got: {0} need {1}", tangents.Length, vertices.Length); tangents = new Vector4[vertices.Length]; }

        Matrix4x4 tm = this.transform.worldToLocalMatrix;
        Matrix4x4 objectMatrix = targetTransform.localToWorldMatrix;

        for (int i = 0; i < vertices.Length; i++) {
            // Points go from the receiver's local space to world, then into the decal's local
            // space.
            vertices[i] = tm.MultiplyPoint(objectMatrix.MultiplyPoint(vertices[i]));
            normals[i] = tm.MultiplyVector(objectMatrix.MultiplyVector(normals[i]));
        }

        Vector3 tangent;

        if (tangents != null && tangents.Length > 0) {
            for (int i = 0; i < tangents.Length; i++) {
                // Only xyz is transformed and written back, so each tangent's w handedness sign is
                // kept.
                tangent = tm.MultiplyVector(objectMatrix.MultiplyVector(tangents[i]));
                tangents[i].x = tangent.x;
                tangents[i].y = tangent.y;
                tangents[i].z = tangent.z;
            }
        }

        if (colours.Length != vertices.Length) {
            colours = new Color[vertices.Length];
            for (int i = 0; i < colours.Length; i++) {
                colours[i] = Color.white;
            }
        }

        BBDecalTriangle[] ts = new BBDecalTriangle[tris.Length / 3];
        int actual = 0;

        Vector3 a, b, c;

        int ia, ib, ic;

        // A positive maxAngle negates the computed face normal before it reaches the filter.
        float ccwMultiplier = this.maxAngle > 0 ? -1 : 1;

        for (int i = 0; i < tris.Length; i += 3) {
            ia = tris[i];
            ib = tris[i + 1];
            ic = tris[i + 2];

            a = vertices[ia];
            b = vertices[ib];
            c = vertices[ic];

            Vector3 center = (a + b + c) / 3;

            if (filterFaces != null) {
                // Cross(a - b, b - c) gives the face normal from the triangle's winding order.
                Vector3 normal = ccwMultiplier * Vector3.Cross(a - b, b - c).normalized;
                if (filterFaces(normal, center) == true) {
                    continue;
                }
            }

            if (actual >= ts.Length) {
                Debug.LogWarningFormat("Decal triangles overrun {0} > {1} : {2}", actual, ts.Length, this.name);
                continue;
            }
            ts[actual] = new BBDecalTriangle(
                new BBDecalVertex(a, normals[ia], uv[ia], uv2[ia], colours[ia], tangents[ia]),
                new BBDecalVertex(b, normals[ib], uv[ib], uv2[ib], colours[ib], tangents[ib]),
                new BBDecalVertex(c, normals[ic], uv[ic], uv2[ic], colours[ic], tangents[ic]),
                targetTransform.GetComponent<Renderer>() as MeshRenderer);
            actual++;
        }

        // Trims the array to the triangles actually kept.
        System.Array.Resize(ref ts, actual);

        return ts;
    }

    /// <summary>
    /// Builds per-vertex tangents from positions and first-channel UVs and writes them to the mesh.
    /// Each triangle's UV-space directions are summed onto its three vertices.
    /// </summary>
    public static void SolveTangents(Mesh mesh) {
        int tcount = mesh.triangles.Length / 3;
        int vcount = mesh.vertices.Length;
        Vector3[] tan1 = new Vector3[vcount];
        Vector3[] tan2 = new Vector3[vcount];

        for (long a = 0; a < tcount * 3; a += 3) {
            long i1 = mesh.triangles[a + 0];
            long i2 = mesh.triangles[a + 1];
            long i3 = mesh.triangles[a + 2];

            Vector3 v1 = mesh.vertices[i1];
            Vector3 v2 = mesh.vertices[i2];
            Vector3 v3 = mesh.vertices[i3];

            Vector2 w1 = mesh.uv[i1];
            Vector2 w2 = mesh.uv[i2];
            Vector2 w3 = mesh.uv[i3];

            float x1 = v2.x - v1.x;
            float x2 = v3.x - v1.x;

            float y1 = v2.y - v1.y;
            float y2 = v3.y - v1.y;

            float z1 = v2.z - v1.z;
            float z2 = v3.z - v1.z;

            float s1 = w2.x - w1.x;
            float s2 = w3.x - w1.x;

            float t1 = w2.y - w1.y;
            float t2 = w3.y - w1.y;

            // Inverse of the UV-space determinant, which scales the position edges into the s and
            // t directions.
            float r = 1.0f / (s1 * t2 - s2 * t1);
            Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
            Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

            tan1[i1] += sdir;
            tan1[i2] += sdir;
            tan1[i3] += sdir;

            tan2[i1] += tdir;
            tan2[i2] += tdir;
            tan2[i3] += tdir;
        }

        Vector4[] tangents = new Vector4[vcount];
        for (long j = 0; j < vcount; j++) {
            Vector3 n = mesh.normals[j];
            Vector3 t = tan1[j];

            // Removes the normal component from the summed s direction and normalizes it, so the
            // tangent lies perpendicular to the normal.
            Vector3 tangent = (t - n * Vector3.Dot(n, t)).normalized;
            tangents[j] = new Vector4(tangent.x, tangent.y, tangent.z);
            // w is -1 when the summed t direction points against Cross(normal, tangent), marking
            // mirrored UVs.
            tangents[j].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[j]) < 0.0f) ? -1.0f : 1.0f;
        }

        mesh.tangents = tangents;
    }

    private void Reset() {
        this.affectLayers = LayerMask.NameToLayer("Everything");
    }

    public virtual void CalculateLocalDecal() { }

    /// <summary>
    /// Rebuilds the decal. The order matters: the property block is applied first, then lastTm is
    /// recorded so UpdateDecalStep sees no change, then the update delegate is refreshed before the
    /// geometry is built.
    /// </summary>
    public void CalculateDecal() {
        this.Validate();

        this.lastTm = this.transform.localToWorldMatrix;
        this.ValidateUpdateType();

        if (this.targetMeshes != null && this.targetMeshes.Count > 0) {
            this.CalculateLocalDecal();
        } else {
            // With no receivers, the mesh is ensured, cleared and assigned, so the decal shows
            // nothing.
            this.VerifyComponents();
            this.meshFilter.sharedMesh = decalMesh;
        }

        // Includes inactive children, so dependants are told even while disabled.
        var dependant = this.GetComponentsInChildren<IDecalDependant>(true);
        if (dependant.Length > 0) {
            for (int i = 0; i < dependant.Length; i++) {
                dependant[i].OnDecalUpdated();
            }
        }

        if (this.calculateDecalCallback != null) {
            this.calculateDecalCallback();
        }
    }

    /// <summary>
    /// Destroyed receivers compare equal to null in Unity and are pruned first, then the match is
    /// by GameObject.
    /// </summary>
    public bool AffectsObject(GameObject targetObject) {
        if (this.targetMeshes == null) {
            this.targetMeshes = new List<BBDecalReceiver>();
        }
        this.targetMeshes.RemoveAll((s) => s == null);
        return this.targetMeshes.FindIndex((s) => s.gameObject == targetObject) >= 0;
    }

    public void ClearTargetMeshes() {
        this.targetMeshes.Clear();
        this.CalculateDecal();
    }

    public bool FindTargetMeshes() {
        // Locked leaves the list untouched and triggers no rebuild.
        if (this.findTargetMeshesMethod == BBDecalFindTargetMeshes.Locked) {
            return false;
        }

        if (this.targetMeshes == null) {
            this.targetMeshes = new List<BBDecalReceiver>();
        }

        // Only FindOnStartReplace clears the list; the other modes add to the existing
        // receivers.
        if (this.findTargetMeshesMethod == BBDecalFindTargetMeshes.FindOnStartReplace) {
            this.targetMeshes.Clear();
        }

        bool found = false;

        if (BBDecalReceiver.Receivers != null && BBDecalReceiver.Receivers.Count > 0) {
            BBDecalReceiver.Receivers.ForEach((BBDecalReceiver reciever) => {
                if (targetMeshes.Contains(reciever)) { return; }
                // Bitwise mask test: receiver layers 0b0100 against affectLayers 0b0011 give 0, so
                // that receiver is skipped.
                if ((reciever.layers.value & this.affectLayers.value) == 0) { return; }

                if (reciever.Test(this)) {
                    this.targetMeshes.Add(reciever);
                    found = true;
                }

            });
        }

        // Rebuilds when something new was added, or when no decal mesh exists yet.
        if (found || this.decalMesh == null) {
            this.CalculateDecal();
        }

        return found;
    }

    /// <summary>
    /// Runs from both OnEnable and Start, so a first activation goes through it twice.
    /// </summary>
    private void Init() {
        // verify targetMeshes only if we desire to find target meshes
        if (this.findTargetMeshesMethod > 0) {
            this.FindTargetMeshes();
        }

        if (this.targetMeshes != null) {
            this.targetMeshes.RemoveAll((target) => target == null);
            this.targetMeshes.ForEach((target) => {
                // Registers this decal with each receiver before the rebuild.
                target.AddDecal(this);
            });

            this.CalculateDecal();
        }

    }

    private void OnEnable() {
        this.Init();
    }

    private void Start() {
        this.Init();
    }

    public void OnRecycle() {
    }

    /// <summary>
    /// Rebuilds when the object is reused.
    /// </summary>
    public void OnSpawn() {
        this.CalculateDecal();
    }

    /// <summary>
    /// Removes previous fragments, then keeps on this renderer only the triangles of the first
    /// source renderer and gives every other renderer's triangles to a new fragment, so each part
    /// can use its own lightmap.
    /// </summary>
    protected BBDecalTriangle[] ProcessLightmappedDecal(BBDecalTriangle[] triangles) {
        this.fragments = new List<BBDecalFragment>(this.GetComponentsInChildren<BBDecalFragment>());

        if (this.fragments != null) {
            for (int i = 0; i < this.fragments.Count; i++) {
                if (this.fragments[i] == null) { continue; }

                // Destroy is deferred and used only in play mode; the editor needs
                // DestroyImmediate.
                if (Application.isPlaying) {
                    UnityEngine.Object.Destroy(this.fragments[i].gameObject);
                } else {
                    UnityEngine.Object.DestroyImmediate(this.fragments[i].gameObject);
                }
            }
            this.fragments.Clear();
        } else {
            this.fragments = new List<BBDecalFragment>();
        }

        if (this.useLightmap && triangles.Length > 0) {
            BBDecalTriangle[] resultTris;
            var splitTrinagles = SplitTrianglesBySourceRenderer(triangles);

            resultTris = splitTrinagles[0].ToArray();

            for (int i = 1; i < splitTrinagles.Count; i++) {
                this.fragments.Add(BBDecalFragment.CreateFragment(this, splitTrinagles[i].ToArray()));
            }

            Renderer self = this.GetComponent<Renderer>();
            // Copies the first source renderer's lightmap slot and scale/offset so this mesh
            // samples the same lightmap area.
            self.lightmapIndex = resultTris[0].sourceRenderer.lightmapIndex;
            self.lightmapScaleOffset = resultTris[0].sourceRenderer.lightmapScaleOffset;

            return resultTris;
        } else {
            // -1 tells Unity this renderer uses no lightmap.
            this.GetComponent<Renderer>().lightmapIndex = -1;
            return triangles;
        }
    }

    public virtual void BuildMeshFromTriangles(Mesh targetMesh, BBDecalTriangle[] triangles) { }

    /// <summary>
    /// Only OnUpdate installs CalculateDecal as the update delegate; OnStart and any other value
    /// leave setters storing values without rebuilding.
    /// </summary>
    private void ValidateUpdateType() {
        switch (this.decalUpdateType) {
            case BBDecalUpdateInterval.OnStart:
                this.update = null; break;
            case BBDecalUpdateInterval.OnUpdate:
                this.update = this.CalculateDecal; break;
            default:
                this.update = null; break;
        }
    }

    public delegate void UpdateDecal();

    protected UpdateDecal update;
    public UpdateDecal calculateDecalCallback;

    private void UpdateColour() {
        

        // MeshOverwrite writes the colour straight into every vertex colour of the current mesh
        // without rebuilding it; the other operations rebuild only when the update delegate is
        // set.
        if (this.ColourOperation == BBDecalColourOperation.MeshOverwrite) {
            Color[] colours = this.DecalMesh.colors;
            for (int i = 0; i < colours.Length; i++) {
                colours[i] = this.Colour;
            }
            this.DecalMesh.colors = colours;
        } else {
            if (this.update != null) {
                this.update();
            }
        }

    }

    private void UpdateDecalStep() {
        // если трансформ изменен то пересчитать декал
        if (this.transform.localToWorldMatrix != this.lastTm) {
            this.CalculateDecal();
        }
    }

    void Update() {
        // The setters call update to rebuild at once; each frame only a moved transform rebuilds.
        if (this.update != null) {
            this.UpdateDecalStep();
        }
    }

    private void Validate() {
        if (this.decalData != null) {

            // Applies the decal data's shared property block to this renderer.
            this.GetComponent<Renderer>().SetPropertyBlock(this.decalData.materialProperty);
        }

    }

    /// <summary>
    /// Ensures a MeshFilter, a MeshRenderer (loading the DefaultDecal material from Resources when
    /// the renderer is created) and a named decal mesh exist; clear empties the mesh for
    /// rebuilding.
    /// </summary>
    protected void VerifyComponents(bool clear = true) {
        if (this.targetMeshes != null) {
            this.targetMeshes.RemoveAll((s) => s == null);
        }

        if (this.meshFilter == null) {
            this.meshFilter = this.GetComponent<MeshFilter>();
            if (this.meshFilter == null) {
                this.meshFilter = this.gameObject.AddComponent<MeshFilter>();
            }
        }

        if (this.meshRenderer == null) {
            this.meshRenderer = this.GetComponent<MeshRenderer>();
            if (this.meshRenderer == null) {
                this.meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
                this.meshRenderer.sharedMaterial = Resources.Load("DefaultDecal", typeof(Material)) as Material;
            }
        }

        if (this.decalMesh == null) {
            this.decalMesh = new Mesh();
            this.decalMesh.name = "DecalMesh" + this.GetInstanceID().ToString();
        }

        if (clear) {
            this.decalMesh.Clear();
        }
    }

    /// <summary>
    /// Merges vertices that lie within Approximately's threshold of each other. Each group is moved
    /// to its average position and then pushed along the group's average normal, and smoothNormals
    /// also writes that normal back to every member.
    /// </summary>
    protected void WeldAndOffset(ref Vector3[] vertices, ref Vector3[] normals) {
        int lastVertex = 0;
        int[] groupIndices = new int[vertices.Length];
        Vector3 unitedNormal;
        Vector3 uniteVertex;
        // The offset is divided by the z scale so it stays constant in world units: offsetDistance
        // 0.001 with z scale 2 gives 0.0005 local units.
        float absoluteOffset = this.offsetDistance / this.transform.localScale.z;

        bool[] usedVerticies = new bool[vertices.Length];

        for (int i = 0; i < vertices.Length; i++) {
            usedVerticies[i] = false;
        }

        for (int i = 0; i < vertices.Length; i++) {
            if (usedVerticies[i]) { continue; }
            usedVerticies[i] = true;

            unitedNormal = normals[i];
            uniteVertex = vertices[i];
            groupIndices[0] = i;
            lastVertex = 1;

            for (int j = i + 1; j < vertices.Length; j++) {
                if (usedVerticies[j]) { continue; }

                // Matches are tested against the group's first vertex, not the running average.
                if (Approximately(vertices[i], vertices[j])) {
                    unitedNormal += normals[j];
                    uniteVertex += vertices[j];
                    groupIndices[lastVertex] = j;
                    usedVerticies[j] = true;
                    lastVertex++;
                }
            }

            if (lastVertex > 0) {
                // Dividing by the count does not change the direction; normalizing alone sets the
                // length to 1.
                unitedNormal = (unitedNormal / lastVertex).normalized;
                uniteVertex /= lastVertex;

                for (int j = 0; j < lastVertex; j++) {
                    if (this.smoothNormals) {
                        normals[groupIndices[j]] = unitedNormal;
                    }
                    vertices[groupIndices[j]] = uniteVertex + unitedNormal * absoluteOffset;
                }
            }
        }
    }
}
