/*
 * Builds one combined mesh of scattered detail meshes from a DetailCloud's samples and shows it
 * through a MeshFilter and MeshRenderer. UpdateDetailObject copies the cloud's samples, can add
 * seeded extra copies per sample, and can sort them along a world axis. It turns each sample into
 * a CombineInstance through ToCombine, merges them into the owned mesh, then passes that mesh to
 * enabled IDetailMeshModifier components. ToCombine reseeds UnityEngine.Random from each sample's
 * seed plus simpleSeed, so a rebuild repeats the same layout. A settings hash stored after each
 * build lets Update rebuild only when settings change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(DetailCloud))]
[ExecuteInEditMode]
public class DetailObjects : MonoBehaviour {

	[SerializeField]
	[InspectorNote("Update Scheme")]
	bool _alwaysUpdate;

	public Mesh[] prototypeMesh;
	public Material material;
	[InspectorNote("Prototypes")]
	public int simpleSeed = 1234;

	/// <summary>
	/// Clamped to at least 1; with MinMeshesPerSample it sets how many meshes each cloud sample
	/// yields, so 1 and 1 mean exactly one mesh per sample.
	/// </summary>
	public int MaxMeshesPerSample
	{
		get{return _maxMeshesPerSample;}
		set{_maxMeshesPerSample = Mathf.Max(1,value);}
	}
	
	[SerializeField]
	[InspectorNote("Points")]
	int _maxMeshesPerSample = 1;
	
	public int MinMeshesPerSample
	{
		get{return _minMeshesPerSample;}
		set{_minMeshesPerSample = Mathf.Max(1,value);}
	}
	
	[SerializeField]
	int _minMeshesPerSample = 1;
	
	/// <summary>
	/// Distance each instance is pushed sideways along its rotated right axis, flattened onto the
	/// plane of the surface normal; 0 turns the push off.
	/// </summary>
	[SerializeField]
	float _expandPosition;

	[InspectorNote("Scale")]
	public float baseScale = 1;
	public float minScale = 0.8f;
	public float maxScale = 1.2f;

	/// <summary>
	/// Blends each instance normal toward gravityVector when positive or toward its opposite when
	/// negative, by the absolute value.
	/// </summary>
	[Range(-1, +1)]
	public float gravitation;

	[SerializeField]
	bool
	_useAlphaForScale = true;
	
	public AnimationCurve 
	scaleDistribution = AnimationCurve.Linear(0,0,1,1);

	[InspectorNote("Gravity")]
	public Vector3 gravityVector = Vector3.down;

	/// <summary>
	/// Each axis is 1 when the distance falloff uses it and 0 when not; Vector3.Scale with this
	/// drops the unused axes before the distance from the local origin is measured.
	/// </summary>
	public Vector3
	scaleMask{get{
			return new Vector3(_useXFalloffDistance?1.0f:0.0f, _useYFalloffDistance?1.0f:0.0f, _useZFalloffDistance?1.0f:0.0f);
		}}

	public Vector3 normalUpDirection = Vector3.up;
	[InspectorNote("Flip")]
	public bool xFlip = false;
	public bool randomXFlip = false;

	/// <summary>
	/// Index into the popup entries: 0 means no sorting, 1 and 2 sort by world X ascending and
	/// descending, 3 and 4 by Y, 5 and 6 by Z; the default 6 puts higher world Z first.
	/// </summary>
	[PopupList("None","-X","+X","-Y","+Y","-Z","+Z")]
	[InspectorNote("Sort")]
	public int sortAxis = 6;

	[InspectorNote("Rotation")]
	public Vector3 baseRotation = new Vector3(90f,0f,0f);
	public float baseAngle = 0;
	public float minAngle = 0;
	public float maxAngle = 0;

	[Range(0f,0.5f)]
	public float normalTurbulence = 0.2f;

	[InspectorNote("UV")]
	public BBDecalUVOperation
	uv1Operation = BBDecalUVOperation.UseReceiverUV1,
	uv2Operation = BBDecalUVOperation.UseReceiverUV2;

	public bool useLightmapping = false;

	[Range(0.01f, 100)]
	public float falloffDistance = 5;

	[InspectorNote("Distance Falloff","Scale instances from it's distance from it's center")]
	public AnimationCurve distanceSizeFalloff;
	public bool useDistanceSizeFalloff = false;

	[SerializeField]
	bool
	_useXFalloffDistance = true,
	_useYFalloffDistance = true,
	_useZFalloffDistance = true;

	/// <summary>
	/// Instances whose scale vector magnitude is at or below this get no mesh; a uniform scale s
	/// has magnitude about 1.732 times s.
	/// </summary>
	[SerializeField]
	float _minScaleCutoff = 0.1f;

	[Range(10, 180)]
	public float falloffAngle = 90;

	[InspectorNote("Angle Falloff","Scale instances from it's angle from it's base")]
	public Vector3 angleSizeVector = Vector3.up;
	public AnimationCurve angleSizeFalloff;
	public bool useAngleSizeFalloff = false;
	public bool angleWorldSpace = false;

	[SerializeField]
	bool _useScaleForOffset = true;

	[InspectorNote("Normal Offset")]
	public float normalOffset = 0.0f;
	public float minNormalOffset = 0.0f;
	public float maxNormalOffset = 0.0f;

	/// <summary>
	/// Each read draws a new Random value, so inside ToCombine it consumes the seeded sequence.
	/// </summary>
	public float RandomNormalOffset{get{return normalOffset+UnityEngine.Random.Range(minNormalOffset, maxNormalOffset);}}

	public MeshFilter targetMeshFilter;

	public DetailCloud cloud;

	/// <summary>
	/// Generated mesh owned by this component, reused across rebuilds and destroyed in OnDestroy.
	/// </summary>
	Mesh mesh;
	int hash;



	/// <summary>
	/// XORs and shifts the settings that shape the layout into one int; Update rebuilds when it
	/// differs from simpleHash. Because &lt;&lt; binds tighter than ^, only the operand right
	/// before each shift is shifted. The material and the prototype array add their object hashes.
	/// </summary>
	public int GetSimpleHashCode()
	{
		int hash = 0;
		hash = baseScale.GetHashCode()^minScale.GetHashCode()^maxScale.GetHashCode()<<1;
		hash ^= baseAngle.GetHashCode()^minAngle.GetHashCode()^maxAngle.GetHashCode()<<1^gravitation.GetHashCode();
		hash ^= normalOffset.GetHashCode()^minNormalOffset.GetHashCode()^maxNormalOffset.GetHashCode()<<1;
		hash ^= simpleSeed.GetHashCode()<<3^normalTurbulence.GetHashCode()<<4;
		hash ^= baseRotation.GetHashCode()
			^3<<uv1Operation.GetHashCode()
			^4<<uv2Operation.GetHashCode()
			^sortAxis.GetHashCode()<<9;
		
		if(distanceSizeFalloff != null)
			hash ^= useDistanceSizeFalloff.GetHashCode()<<6
			^distanceSizeFalloff.GetHashCode()<<7
			^falloffDistance.GetHashCode()<<5;
		
		if(angleSizeFalloff != null)
			hash ^= useAngleSizeFalloff.GetHashCode()<<6
			^angleSizeFalloff.GetHashCode()<<7
			^falloffAngle.GetHashCode()<<5
			^angleSizeVector.GetHashCode();
		
		hash ^= randomXFlip.GetHashCode()<<8 ^ xFlip.GetHashCode()<<6;

		if(material != null && prototypeMesh != null)
			hash ^= material.GetHashCode()<<8^prototypeMesh.GetHashCode();

		return hash;		
	}

	void OnDestroy()
	{
		DestroyImmediate(mesh);
	}

	public void BuildDetailMesh ()
	{
		UpdateDetailObject();
	}

	public void UpdateDetailObject()
	{
		#region Begin and disable checks
		// Without prototypes nothing is rebuilt, and any mesh already assigned stays in place.
		if(prototypeMesh == null || prototypeMesh.Length == 0)return;

		if(cloud == null)cloud = GetComponent<DetailCloud>();
		// Hooks UpdateDetailObject onto the cloud's buildDetailMesh delegate unless that delegate
		// already equals this single handler.
		if(cloud.buildDetailMesh != UpdateDetailObject) cloud.buildDetailMesh += UpdateDetailObject;
		if(mesh == null)
		{
			mesh = new Mesh();
			mesh.name = "DetailMesh";
		}

		if(targetMeshFilter == null)
		{
			targetMeshFilter = GetComponent<MeshFilter>();
			if(targetMeshFilter == null)targetMeshFilter = gameObject.AddComponent<MeshFilter>();
			var meshRenderer = GetComponent<MeshRenderer>();
			if(meshRenderer == null)meshRenderer = gameObject.AddComponent<MeshRenderer>();
		}

		// lightmapIndex -1 tells Unity the renderer uses no lightmap.
		if(useLightmapping)
		{
			targetMeshFilter.GetComponent<Renderer>().lightmapIndex = cloud.lightmapIndex;
			targetMeshFilter.GetComponent<Renderer>().lightmapScaleOffset = cloud.lightmapTilingOffset;
		}
		else
		{
			targetMeshFilter.GetComponent<Renderer>().lightmapIndex = -1;
		}
		#endregion

		// Working list built from copies of the cloud's samples; the appends and sorting below
		// touch only this list.
		var sInstanceData = cloud.instanceData.ConvertAll(
			d=>new DetailCloudInstanceData(d)
			);

		// If needed, use simple cloud to generate multiple meshes per instance,
		// Using sum of each sample's offset and simple seed to display them 
		if(_maxMeshesPerSample > 1 || _minMeshesPerSample > 1)
		{
			// Saved so the global Random state comes back after the per-sample reseeding below.
			var globalSeed = UnityEngine.Random.seed;
			
			// Snapshot of the original samples, so extra copies are drawn only from real samples
			// and never from copies added in this loop.
			var sampledInstanceData = new List<DetailCloudInstanceData>(sInstanceData.ToArray());

			// The int Range upper bound is exclusive, hence the +1, and the draw minus 1 counts
			// extra copies beyond the original. Example: min 1 and max 3 give Range(1,4), so 1 to
			// 3 meshes, meaning 0 to 2 extra copies per sample.
			int localCount = 0,
			minPrototype = Mathf.Min(_minMeshesPerSample, _maxMeshesPerSample),
			maxPrototype = Mathf.Max(_minMeshesPerSample, _maxMeshesPerSample)+1;
			for (int c = 0; c < sampledInstanceData.Count; c++)
			{
				// Seeding by simpleSeed plus the sample index makes the copy count and the picks
				// repeat on every rebuild.
				UnityEngine.Random.seed = simpleSeed + c;

				localCount = UnityEngine.Random.Range(minPrototype , maxPrototype) - 1;

				for (int i = 0; i < localCount; i++) {
					sInstanceData.Add(new DetailCloudInstanceData(
						sampledInstanceData[UnityEngine.Random.Range(0,sampledInstanceData.Count)]
						,simpleSeed + c + i)); // Extra offset per sample
				}
			}
			
			UnityEngine.Random.seed = globalSeed;		
		}

		#region Used to sort the meshes
		// Sorting sets the order in which instances are combined, and so the vertex and triangle
		// order of the final mesh; every comparison transforms both positions to world space.
		var localSortAxis = sortAxis;
		if(localSortAxis == 6)
		{
			// Comparing y against x reverses the order, so larger Z comes first; the odd indices
			// compare x against y for ascending order.
			sInstanceData.Sort((DetailCloudInstanceData x, DetailCloudInstanceData y)=>
			{return
					transform.TransformPoint(y.position).z.CompareTo(
					transform.TransformPoint(x.position).z);});
		}

		if(localSortAxis == 5)
		{
			sInstanceData.Sort((DetailCloudInstanceData x, DetailCloudInstanceData y)=>
			{return
					transform.TransformPoint(x.position).z.CompareTo(
					transform.TransformPoint(y.position).z);});
		}

		if(localSortAxis == 4)
		{
			sInstanceData.Sort((DetailCloudInstanceData x, DetailCloudInstanceData y)=>
			{return
					transform.TransformPoint(y.position).y.CompareTo(
					transform.TransformPoint(x.position).y);});
		}

		if(localSortAxis == 3)
		{
			sInstanceData.Sort((DetailCloudInstanceData x, DetailCloudInstanceData y)=>
			{return
					transform.TransformPoint(x.position).y.CompareTo(
					transform.TransformPoint(y.position).y);});
		}

		if(localSortAxis == 2)
		{
			sInstanceData.Sort((DetailCloudInstanceData x, DetailCloudInstanceData y)=>
			{return
					transform.TransformPoint(y.position).x.CompareTo(
					transform.TransformPoint(x.position).x);});
		}

		if(localSortAxis == 1)
		{
			sInstanceData.Sort((DetailCloudInstanceData x, DetailCloudInstanceData y)=>
			{return
					transform.TransformPoint(x.position).x.CompareTo(
					transform.TransformPoint(y.position).x);});
		}
		#endregion

		// Invoke ToCombine for every instance data in cloud, making combine instances
		var combines = sInstanceData.ConvertAll(
			i=>
			ToCombine(i)
		);
		
		// Remove result with no mesh
		combines.RemoveAll(c=>c.mesh == null);

		// Combine created combine instances, making a convergence of all the base meshes
		mesh.CombineMeshes(combines.ToArray());

		// Clean up the meshes used in the combine instances
		if(Application.isPlaying)
			combines.ForEach(c=>Destroy(c.mesh));
		else
			combines.ForEach(c=>DestroyImmediate(c.mesh));

		// Enabled modifiers on this object edit the combined mesh in place, in GetComponents
		// order, before it is assigned to the filter.
		var components = GetComponents<IDetailMeshModifier>();
		for (int i = 0; i < components.Length; i++) {
			if((components[i] as MonoBehaviour).enabled)
				components[i].ModifyDetailMesh(mesh);
		}

		targetMeshFilter.sharedMesh = mesh;
		targetMeshFilter.GetComponent<Renderer>().sharedMaterial = material;

		// Stored so Update sees no change until a setting alters the hash.
		simpleHash = GetSimpleHashCode();
	}

	/// <summary>
	/// Turns one sample into a CombineInstance in this object's local space. It returns an instance
	/// with a null mesh when the scale falls under the cutoff or no prototype is set, and the
	/// caller filters those out. Each random draw follows a reseed to data.seed + simpleSeed, so a
	/// sample gets the same values on every rebuild.
	/// </summary>
	public CombineInstance ToCombine(
		DetailCloudInstanceData data)
	{
		#region Normal direction and match up with gravity
		Vector3 normalDirection = transform.TransformDirection(data.direction);
		// Example: gravitation -0.5 moves the normal halfway toward -gravityVector, while 0 keeps
		// the surface normal.
		Vector3 gravityBasedNormal = Vector3.Lerp(normalDirection,gravityVector*Mathf.Sign(gravitation),Mathf.Abs(gravitation));
		gravityBasedNormal.Normalize();

		// Turbulence is added after normalizing, so the normal's length can differ from 1, and
		// that length also scales the normal offset below.
		UnityEngine.Random.seed = data.seed + simpleSeed;

		// Offset the normal direction using data seed and simple seed
		gravityBasedNormal += UnityEngine.Random.insideUnitSphere * normalTurbulence;
		#endregion

		// Local position, used for the distance falloff before it is replaced by the world
		// position.
		Vector3 cloudPosition = data.position;

		// Set the seed using simple seed and datas
		UnityEngine.Random.seed = data.seed + simpleSeed;
		// Set the scale of the instance using a mix of min and max scale, base scale is for the local scale of the detailcloud. minmax is random on instance
		Vector3 iScale = Vector3.one * bbMath.Lerp(minScale,maxScale,scaleDistribution.Evaluate(UnityEngine.Random.value))*baseScale;
		
		#region Instance size falloffs
		// Stays 1 when distance falloff is off; it is also the blend factor for the normal offset.
		float normalizedDistanceForDistanceFalloff = 1;
		if(useDistanceSizeFalloff && falloffDistance > 0)
		{
			// Example: a local position (3,4,9) with Z masked off and falloffDistance 5 gives 5/5
			// = 1, so the curve is read at 1.
			normalizedDistanceForDistanceFalloff = distanceSizeFalloff.Evaluate(Vector3.Scale(cloudPosition,scaleMask).magnitude/falloffDistance);
			iScale *= normalizedDistanceForDistanceFalloff;
		}

		// Alpha changes only the offset blend factor, not iScale.
		if(_useAlphaForScale)
			normalizedDistanceForDistanceFalloff *= data.alpha;

		// The sqrMagnitude check skips a zero reference vector, which has no angle.
		if(useAngleSizeFalloff && falloffAngle > 0 && angleSizeVector.sqrMagnitude > 0.0001f)
		{
			var referenceUp = angleSizeVector;
				
			if(!angleWorldSpace)
				referenceUp = targetMeshFilter.transform.TransformDirection(referenceUp);

			// Deg2Rad cancels out, so this is the angle divided by falloffAngle: 45 degrees with
			// falloffAngle 90 reads the curve at 0.5.
			iScale *= angleSizeFalloff.Evaluate((Vector3.Angle(gravityBasedNormal, referenceUp)*Mathf.Deg2Rad)/(falloffAngle*Mathf.Deg2Rad));
		}
		#endregion

		// Calculate the instance offset using normal and position of the data, then calculate and add normal offset
		cloudPosition = transform.TransformPoint(data.position);
		// With _useScaleForOffset the offset passes through bbMath.Lerp with minNormalOffset, a
		// random offset and the falloff factor; in both branches iScale scales it per axis.
		if(_useScaleForOffset)
		cloudPosition += Vector3.Scale(iScale,gravityBasedNormal*
		               bbMath.Lerp(minNormalOffset,
		            RandomNormalOffset,
		                   normalizedDistanceForDistanceFalloff));
		else
		cloudPosition += Vector3.Scale(
		 iScale,gravityBasedNormal*RandomNormalOffset);

		if(xFlip) iScale.x *= -1;
		// Even seeds flip; with xFlip also set, the two negations cancel.
		if(randomXFlip) iScale.x *= ((data.seed & 1)==0 ?-1:1);	

		CombineInstance result;
		result = new CombineInstance();
		// Null entries are dropped before choosing, so an empty slot is never picked.
		var meshes = new List<Mesh>(prototypeMesh);
		meshes.RemoveAll(m=>m==null);
		// Example: a uniform scale of 0.05 has magnitude about 0.087, under the default cutoff of
		// 0.1, so no mesh is made.
		if(iScale.magnitude > _minScaleCutoff && meshes.Count > 0)
		{
			UnityEngine.Random.seed = data.seed+simpleSeed;
			// A copy of the chosen prototype, because its UVs are rewritten; the caller destroys
			// these copies after combining.
			var resultMesh = Mesh.Instantiate(meshes[UnityEngine.Random.Range(0, meshes.Count)]) as Mesh;

			Vector2[] uvs = resultMesh.uv,
			uvs2 = resultMesh.uv2;
			
			// Spin around the final normal by baseAngle plus a random angle between minAngle and
			// maxAngle.
			var iRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(minAngle,maxAngle)+baseAngle,gravityBasedNormal);

			if(
				_expandPosition != 0)
				cloudPosition += Vector3.ProjectOnPlane(iRotation*Vector3.right,normalDirection)*_expandPosition;
			
			#region Resolving UVs
			// The receiver modes fill every vertex with one sample UV, so the whole instance reads
			// a single point of the receiver's UV space; other modes keep the prototype UVs.
			if(uv1Operation == BBDecalUVOperation.UseReceiverUV1)
			{
				for (int i = 0; i < uvs.Length; i++)
				{
					uvs[i] = data.uv;
				}
			}

			if(uv1Operation == BBDecalUVOperation.UseReceiverUV2)
			{
				for (int i = 0; i < uvs.Length; i++)
				{
					uvs[i] = data.uv2;
				}
			}

			if(uv2Operation == BBDecalUVOperation.UseReceiverUV1)
			{
				// A prototype without a second UV set gets a new array sized to its vertex count.
				if(uvs2.Length != resultMesh.vertexCount)
					uvs2 = new Vector2[resultMesh.vertexCount];
				for (int i = 0; i < uvs2.Length; i++)
				{
					uvs2[i] = data.uv;
				}
			}

			if(uv2Operation == BBDecalUVOperation.UseReceiverUV2)
			{
				if(uvs2.Length != resultMesh.vertexCount)
					uvs2 = new Vector2[resultMesh.vertexCount];
				for (int i = 0; i < uvs2.Length; i++)
				{
					uvs2[i] = data.uv2;
				}
			}
			
			resultMesh.uv = uvs;
			resultMesh.uv2 = uvs2;
			#endregion

			result.mesh = resultMesh;

			UnityEngine.Random.seed = data.seed + simpleSeed;
			
			// baseRotation applies first. LookRotation then aims forward along the normal, using
			// normalUpDirection taken through this transform as up, and the random spin comes
			// last. worldToLocalMatrix brings the world TRS into this object's space for
			// CombineMeshes.
			result.transform =
				(transform.worldToLocalMatrix) * 
				Matrix4x4.TRS(cloudPosition,
			             iRotation*Quaternion.LookRotation(gravityBasedNormal,transform.TransformDirection(normalUpDirection))*Quaternion.Euler(baseRotation),
			             iScale);
		}

		return result;
	}

	/// <summary>
	/// Unity calls Reset when the component is added or reset. It prefers a MeshFilter on this
	/// object or a child and adds any missing filter or renderer.
	/// </summary>
	void Reset()
	{
		targetMeshFilter = GetComponentInChildren<MeshFilter>();
		if(targetMeshFilter == null)targetMeshFilter = gameObject.AddComponent<MeshFilter>();
		var meshRenderer = targetMeshFilter.GetComponent<MeshRenderer>();
		if(meshRenderer == null)targetMeshFilter.gameObject.AddComponent<MeshRenderer>();
	}

	void OnEnable () {
		if(cloud == null)cloud = GetComponent<DetailCloud>();
		UpdateDetailObject();
	}

	void Start()
	{
		// Builds only when the target has no mesh yet and the cloud has samples.
		if(targetMeshFilter != null && 
		   targetMeshFilter.sharedMesh == null && 
		   cloud != null && cloud.instanceData != null && cloud.instanceData.Count > 0)
		{
			UpdateDetailObject();
		}
	}

	int simpleHash;

	/// <summary>
	/// Runs in the editor, or in play mode only with _alwaysUpdate; the hash comparison keeps it
	/// from rebuilding every frame.
	/// </summary>
	void Update()
	{
		if(!Application.isPlaying || _alwaysUpdate)
			if(simpleHash != GetSimpleHashCode())
				UpdateDetailObject();
	}
}
