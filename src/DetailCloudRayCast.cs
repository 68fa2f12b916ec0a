/*
 * Places detail instances by casting rays along this object's forward axis from random points on
 * the back face of a box of size, centred on this object. The rays hit a temporary MeshCollider
 * that copies targetMesh's mesh and transform. Each hit is stored in this object's local space,
 * with UVs from bbMeshUtility.GetDistanceFromMesh, and its normal can be averaged with extra
 * nearby rays. The temporary object is then destroyed, the hash stored, and buildDetailMesh
 * invoked.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DetailCloudRayCast : DetailCloud
{
	/// <summary>
	/// Radius of the circle, in local units, around each ray origin used for the extra smoothing
	/// rays.
	/// </summary>
	[Range (0, 1)]
	public float smoothRadius;
	public Vector3 size = Vector3.one;
	[Range(0, 10)]
	public int smoothIterations = 4;

	protected override void CalculateDetailsLocal ()
	{
		UnityEngine.Random.seed = seed;
		if (targetMesh == null)return;
			
		GameObject tempGameObject = new GameObject("TempCastObject");
		// The collider sits under targetMesh's parent with its position, rotation and scale, so
		// hits land on the mesh as rendered. Collider.Raycast tests only this collider.
		MeshCollider tempCollider = tempGameObject.AddComponent <MeshCollider>();
		tempGameObject.transform.parent = targetMesh.transform.parent;
		tempGameObject.transform.position = targetMesh.transform.position;
		tempGameObject.transform.localScale = targetMesh.transform.localScale;
		tempGameObject.transform.rotation = targetMesh.transform.rotation;
		tempCollider.sharedMesh = null;
		tempCollider.sharedMesh = targetMesh.sharedMesh;
		
		// TRANSFORM RELATED STUFF
		Transform transform = this.transform;
		Ray ray = new Ray (Vector3.zero, transform.forward);
		RaycastHit hit;
		// Holds at most smoothIterations extra hits, since each smoothing ray adds one at most.
		RaycastHit[] smoothHits = new RaycastHit[this.smoothIterations];
		int smoothIteration = 0;
		if (instanceData == null)
		{
			instanceData = new System.Collections.Generic.List<DetailCloudInstanceData> ();
		}
		instanceData.Clear ();
		Vector3 pos;
		Vector3 dir;
		
		Vector3 extents = size * 0.5f;

		//safety
		if (tempCollider == null)
		{
				return;
		}

		Vector2[] UV = targetMesh.sharedMesh.uv;
		Vector2[] UV2 = targetMesh.sharedMesh.uv2;
		int[] tris = targetMesh.sharedMesh.triangles;
		
		for (int i=0; i<instanceCount; i++)
		{
			smoothIteration = 0;
			// Seeding with seed + i ties each instance's origin to its index, so changing
			// instanceCount keeps earlier instances.
			UnityEngine.Random.seed = seed + i;
			// ray start point
			pos = new Vector3 (UnityEngine.Random.Range (-extents.x, extents.x), UnityEngine.Random.Range (-extents.y, extents.y), -extents.z); 
			ray.origin = transform.TransformPoint (pos);
			
			
			// The ray length of size.z spans the box depth from the back face.
			if (tempCollider.Raycast (ray, out hit, size.z))
			{
					//store data
					bbMeshUtility.MeshHitPoint meshPoint = bbMeshUtility.GetDistanceFromMesh (targetMesh.sharedMesh, 
					                                                                        hit.point, 
					                                                                        tempCollider.transform.localToWorldMatrix);
	
					//smoothing
					if (smoothRadius > 0 && smoothIterations > 1)
					{
							for (int j=0; j<smoothIterations; j++)
							{
									// ray start point
									UnityEngine.Random.seed = seed + i + j;
									// Each extra ray starts at a seeded random offset inside a
									// circle in the local x/y plane around the original origin.
									ray.origin = transform.TransformPoint (pos + (Vector3)UnityEngine.Random.insideUnitCircle * smoothRadius);
									// STEP 1: prepare data 
									if (tempCollider.Raycast (ray, out smoothHits [smoothIteration], size.z))
									{
											smoothIteration ++;
									}
							}
					}
					
					// average normal
					dir = hit.normal;
					if (smoothIteration > 0)
					{
							// Adds each extra hit normal to the main normal and divides by the
							// number of extra hits.
							for (int k=0; k<smoothIteration; k++)
							{
									dir += smoothHits[k].normal;
							}
							dir /= smoothIteration;
					}
					UnityEngine.Random.seed = seed + i;
					instanceData.Add (new DetailCloudInstanceData (transform.InverseTransformPoint (hit.point), 
				                                              transform.InverseTransformDirection (dir), 
				                                              seed + i, 
				                                              meshPoint.uv, 
				                                              meshPoint.uv2, 
				                                              1));
			}
		}
		
		// Destroy is unavailable in edit mode, so DestroyImmediate removes the temporary collider
		// there.
		if (Application.isPlaying)
		{
			Destroy (tempGameObject);
		}
		else
		{
			DestroyImmediate (tempGameObject);
		}

		hash = GetHashCode ();
		if (buildDetailMesh != null)
		{
				buildDetailMesh ();
		}
	}
}
