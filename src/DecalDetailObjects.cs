/*
 * Scatters copies of prototype meshes over the surface of the attached BBDecalBase's DecalMesh and
 * merges them into one mesh on a child "target" object. The decal drives this: OnEnable registers
 * CalculateDecal on the decal's calculateDecalCallback, so each decal change rebuilds the result.
 * Each rebuild casts rays along this object's forward axis against a temporary MeshCollider
 * holding the decal mesh. Every hit becomes a CombineInstance with a seeded random scale, a
 * prototype, and a rotation built from the hit normal.
 */
using		UnityEngine;
using		System;
using		System.Collections.Generic;
using		UnityEngine.Serialization;

[ExecuteInEditMode]
public class DecalDetailObjects : MonoBehaviour
{
	/// <summary>
	/// Inspector settings for one scatter; every random draw in CalculateDecal is seeded from seed,
	/// so equal settings give the same layout.
	/// </summary>
	[Serializable] public class ObjectSettings
	{
		public int instanceCount = 10;
		public float baseScale = 1.0f;
		public float minScale = 0.8f;
		public float maxScale = 1.2f;
		public float baseAngle = 0;
		public float minAngle = 0;
		public float maxAngle = 0;
		public int seed = 1234;
		/// <summary>
		/// Positive values bend each direction toward world down, negative ones toward world up,
		/// and 0 keeps the surface normal.
		/// </summary>
		[Range (-1.0f, 1.0f)]
		public float gravitation;
		/// <summary>
		/// Largest length of the random offset added to the already normalized direction.
		/// </summary>
		[Range (0, 0.5f)]
		public float normalTurbulence = 0.2f;
		/// <summary>
		/// When on, the curve is evaluated at masked distance divided by falloffDistance, and its
		/// value scales each instance.
		/// </summary>
		public bool useDistanceSizeFalloff;
		public AnimationCurve distanceSizeFalloff; 
		[Range(0.01f, 10.0f)]
		public float falloffDistance = 5;
		
		/// <summary>
		/// These pick which target-space axes count toward the falloff distance; by default only x
		/// and y do.
		/// </summary>
		[SerializeField] bool			_xScaleMask = true;
		[SerializeField] bool			_yScaleMask = true;
		[SerializeField] bool			_zScaleMask = false;

		public Mesh[]					prototypeMesh;
		public Material					material;

		
		/// <summary>
		/// Turns the three masks into a 0/1 vector, e.g. (1,1,0) for the defaults, so Vector3.Scale
		/// can drop the unmasked axes.
		/// </summary>
		public Vector3					scaleMask
		{
			get {
				return new Vector3(_xScaleMask?1.0f:0.0f, _yScaleMask?1.0f:0.0f, _zScaleMask?1.0f:0.0f);
			}
		}

		/// <summary>
		/// Folds every setting into one int by XOR, with some values shifted first. The curve,
		/// material and mesh array add their own object hashes, so swapping in another array
		/// changes the result.
		/// </summary>
		public int GetHashCode()
		{
			return 	baseScale.GetHashCode() ^ 
					minScale.GetHashCode() ^ 
					maxScale.GetHashCode()<<1 ^ 
					instanceCount.GetHashCode()<<2 ^
					baseAngle.GetHashCode() ^ 
					minAngle.GetHashCode() ^
					maxAngle.GetHashCode()<<4 ^ 
					gravitation.GetHashCode() ^ 
					seed.GetHashCode()<<8 ^
					normalTurbulence.GetHashCode()<<16 ^ 
					falloffDistance.GetHashCode() ^ 
					useDistanceSizeFalloff.GetHashCode() ^
					distanceSizeFalloff.GetHashCode () ^
					material.GetHashCode () ^
					prototypeMesh.GetHashCode () ^
					_xScaleMask.GetHashCode () ^
					_yScaleMask.GetHashCode () ^
					_zScaleMask.GetHashCode ();
		}
	}

	public					ObjectSettings				settings;
	public MeshFilter		targetMeshFilter;
	/// <summary>
	/// Looked up on this GameObject when unassigned; its DecalMesh is the surface the instances are
	/// placed on.
	/// </summary>
	public					BBDecalBase						decal;
	/// <summary>
	/// Output mesh, created once and refilled by CombineMeshes on every rebuild.
	/// </summary>
	public					Mesh						mesh;

	/// <summary>
	/// Settings hash taken at the end of the last completed rebuild.
	/// </summary>
	int							hash = 0;

	/// <summary>
	/// Fetches the decal from this GameObject if none is assigned, then hooks CalculateDecal so
	/// every decal update triggers a rebuild.
	/// </summary>
	void OnEnable ()
	{
		if (decal == null)
		{
			decal = GetComponent<BBDecalBase> ();
		}
		decal.calculateDecalCallback += CalculateDecal;
	}

	// called by the decal whenever it's changed
	void CalculateDecal ()
	{
		if (decal == null)
		{
			decal = GetComponent<BBDecalBase> ();
		}
		// A decal mesh with fewer than 3 triangle indices holds no triangle to hit, so the
		// previous result is kept.
		if (decal != null && decal.DecalMesh.triangles.Length < 3)
		{return;}
		// The target is created as a child with identity local transform, so its space starts
		// equal to this object's until the inverse scale below is applied.
		if (targetMeshFilter == null)
		{
			// create new gameobject for targetObjects
			GameObject go = new GameObject ("target", typeof (MeshRenderer));
			targetMeshFilter = go.AddComponent <MeshFilter>();
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.transform.localRotation = Quaternion.identity;
		}
		// With no prototype to copy nothing can be built; the error is logged and the old mesh
		// stays.
		if (settings.prototypeMesh == null || settings.prototypeMesh.Length == 0)
		{
			Debug.LogError ("prototypeMesh needs to be set in the inspector");
			return;
		}
		if (mesh == null)
		{
			mesh = new Mesh ();
			mesh.name = "DetailObjects";
		}
		
		targetMeshFilter.sharedMesh = mesh;
		List<CombineInstance> instances = new List<CombineInstance> ();
		
		UnityEngine.Random.seed = settings.seed;
		
		//create temporary gameobject for ray cast test
		GameObject tempGameObject = new GameObject ("TempObject");
		// A throwaway MeshCollider lets Collider.Raycast test only the decal mesh and ignore every
		// other collider in the scene.
		MeshCollider tempCollider = tempGameObject.AddComponent <MeshCollider>();
		
		//everything is relative to this object
		tempGameObject.transform.parent = this.transform;
		tempGameObject.transform.localPosition = Vector3.zero;
		tempGameObject.transform.localScale = Vector3.one;
		tempGameObject.transform.localRotation = Quaternion.identity;
		tempCollider.sharedMesh = null;
		tempCollider.sharedMesh = decal.DecalMesh;
		
		// TRANSFORM RELATED STUFF
		Transform dt = this.transform;
		Transform targetTransform = targetMeshFilter.transform;
		// Only the direction is fixed here; each instance sets its own origin.
		Ray ray = new Ray (Vector3.zero, dt.forward);
		RaycastHit hit;
		Vector3 randomDir;
		Vector3 hitPointLocal;
		Vector3 scale = dt.localScale;
		
		// The target gets the inverse of this object's local scale so the scatter is not
		// stretched. For example, a local scale of (2,4,1) gives the target (0.5,0.25,1), which
		// cancels the parent scale.
		scale.x = 1.0f / scale.x;
		scale.y = 1.0f / scale.y;
		scale.z = 1.0f / scale.z;

		targetTransform.localScale = scale;
		
		for (int i=0; i<settings.instanceCount; i++)
		{
			// ray start point
			UnityEngine.Random.seed = settings.seed + i;
			ray.origin = dt.TransformPoint (new Vector3 (UnityEngine.Random.Range (-0.5f, 0.5f), UnityEngine.Random.Range (-0.5f, 0.5f), 0));
			// STEP 1: prepare data
			if (tempCollider.Raycast (ray, out hit, dt.localScale.z))
			{
				// Restarts the sequence for this index, so the scale, turbulence, prototype and
				// angle draws below repeat for the same seed and index.
				UnityEngine.Random.seed = settings.seed + i;
				
				//no random value is used for the hit point
				hitPointLocal = targetTransform.InverseTransformPoint (hit.point);
				
				// STEP 1.5: scaleing
				scale = Vector3.one  
					* UnityEngine.Random.Range (settings.minScale, settings.maxScale) 
					* (settings.baseScale);
				CombineInstance instance = new CombineInstance ();
				if (settings.useDistanceSizeFalloff && settings.falloffDistance > 0)
				{
					// Distance is measured from the target origin on the masked axes. For example,
					// hit (3,4,2) with mask (1,1,0) gives 5; with falloffDistance 5 the curve is
					// read at 1.
					scale *= settings.distanceSizeFalloff.Evaluate (Vector3.Scale(hitPointLocal, settings.scaleMask).magnitude / settings.falloffDistance);
				}
				// A zero scale, e.g. from a curve that falls to 0, drops the instance, so the
				// falloff can also cull.
				if (scale.sqrMagnitude > 0)
				{
					// STEP 2: determine scale and direction
					randomDir = hit.normal;
					
					// Lerp by the absolute gravitation value; 0.5 gives a direction halfway
					// between the normal and world down before normalizing.
					if (settings.gravitation > 0)
					{
						randomDir = Vector3.Lerp (randomDir, Vector3.down, settings.gravitation);
					}
					else if (settings.gravitation < 0)
					{
						randomDir = Vector3.Lerp (randomDir, Vector3.up, Mathf.Abs (settings.gravitation));
					}
					randomDir.Normalize ();
					// Turbulence is added after normalizing, so the direction may end up longer or
					// shorter than 1.
					randomDir += UnityEngine.Random.insideUnitSphere * (settings.normalTurbulence);

					Debug.DrawRay (hit.point, randomDir, Color.red);
					// CombineMeshes takes matrices in the output mesh's space, so the direction
					// moves into the target's local space like the hit point.
					randomDir = targetTransform.InverseTransformDirection (randomDir);
					
					//fill position, rotation and mesh data into combine instance
					instance.mesh = settings.prototypeMesh[UnityEngine.Random.Range (0, settings.prototypeMesh.Length)];
					
					// The prototype is first turned -90° about X, then aligned to the direction
					// with LookRotation. Finally it is spun around the direction by a random angle
					// between minAngle and maxAngle plus baseAngle.
					instance.transform = 
						Matrix4x4.TRS (hitPointLocal, Quaternion.AngleAxis 
							(UnityEngine.Random.Range (settings.minAngle, settings.maxAngle) + settings.baseAngle, randomDir) 
							* Quaternion.LookRotation (randomDir, Vector3.forward)
							* Quaternion.Euler (-90, 0, 0)
							, scale);
	
					instances.Add (instance);
				}
			}
		}
		// Destroy is unavailable in edit mode, so the collider is removed with DestroyImmediate
		// there.
		if (Application.isPlaying)
		{
			Destroy (tempGameObject);
		}
		else
		{
			DestroyImmediate (tempGameObject);
		}
		// Instances drawn from null slots of the prototype array are dropped before combining.
		instances.RemoveAll (c => c.mesh == null);
		mesh.CombineMeshes (instances.ToArray());
		targetMeshFilter.GetComponent <Renderer>().sharedMaterial = settings.material;
		hash = settings.GetHashCode ();
	}
}
