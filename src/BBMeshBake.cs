/*
 * Pairs a mesh with a flag for unwrapping its UV2; the BBMeshBake component declares no members.
 */
using UnityEngine;

public class BBMeshBakeHandle
{
	public Mesh mesh;
	public bool unwrapUV2;
	
	public BBMeshBakeHandle (Mesh mesh, bool unwrapUV2)
	{
		this.mesh = mesh;
		this.unwrapUV2 = unwrapUV2;
	}
}

public class BBMeshBake : MonoBehaviour
{
}
