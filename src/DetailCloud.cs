/*
 * Base component for detail placement. It holds instanceData, a list of per-instance records
 * (local position, direction, seed, UVs, alpha) that subclasses fill in CalculateDetailsLocal.
 * CalculateDetails first copies the lightmap scale/offset and index from the target mesh's
 * renderer, then runs that override. OnDecalUpdated, from IDecalDependant, reruns the whole
 * calculation. Subclasses invoke buildDetailMesh after refilling the list, so listeners can
 * rebuild from the new data.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Serialization;

[Serializable]
public class DetailCloudInstanceData
{
		public Vector3 position;
		public Vector3 direction;
		public int seed;
		public Vector2 uv;
		public Vector2 uv2;
		public Color color;
		public float alpha;

		public DetailCloudInstanceData (DetailCloudInstanceData other)
		{
				this.position = other.position;
				this.direction = other.direction;
				this.seed = other.seed;
				this.uv = other.uv;
				this.uv2 = other.uv2;
				this.alpha = other.alpha;
		}

		/// <summary>
		/// Copy that replaces only the seed with the given value.
		/// </summary>
		public DetailCloudInstanceData (DetailCloudInstanceData other, int seed)
		{
				this.position = other.position;
				this.direction = other.direction;
				this.seed = seed;
				this.uv = other.uv;
				this.uv2 = other.uv2;
				this.alpha = other.alpha;
		}

		public DetailCloudInstanceData (Vector3 position, Vector3 direction, int seed, Vector2 uv, Vector2 uv2, float alpha)
		{
				this.position = position;
				this.direction = direction;
				this.seed = seed;
				this.uv = uv;
				this.uv2 = uv2;
				this.alpha = alpha;
		}
}

[ExecuteInEditMode]
public class DetailCloud : MonoBehaviour, IDecalDependant
{
	public int												instanceCount = 10;
	public int												seed = 1234;
	public MeshFilter										targetMesh;
	public Vector4											lightmapTilingOffset;
	public int												lightmapIndex;
	public List<DetailCloudInstanceData>      				instanceData;

	/// <summary>
	/// Listeners called by subclasses after instanceData has been refilled.
	/// </summary>
	public Action											buildDetailMesh;

	/// <summary>
	/// Hash stored by subclasses after each calculation.
	/// </summary>
	protected int											hash;
	
	/// <summary>
	/// Mixes instanceCount, seed and the local-to-world matrix, so moving, rotating or scaling the
	/// object changes the hash.
	/// </summary>
	public override int GetHashCode ()
	{
		int hashCode = 0;
		
		hashCode = 	instanceCount.GetHashCode ()<<2 ^
					seed.GetHashCode (); 
		if (transform != null)
		{
			hashCode ^= transform.localToWorldMatrix.GetHashCode ()<<5;
		}
		return hashCode;
	}
	
	public void CalculateDetails ()
	{
		if (targetMesh != null)
		{
				lightmapTilingOffset = targetMesh.GetComponent<Renderer> ().lightmapScaleOffset;
				lightmapIndex = targetMesh.GetComponent<Renderer> ().lightmapIndex;
		}
		CalculateDetailsLocal ();
	}

	public void OnDecalUpdated()
	{
		CalculateDetails();
	}

	/// <summary>
	/// Empty in the base class; subclasses refill instanceData here.
	/// </summary>
	protected virtual void CalculateDetailsLocal ()
	{
	}
}
