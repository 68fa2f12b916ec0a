/*
 * Writes a Mapping vector, taken from the object's world position, into the renderer's property
 * block. It runs on enable and again whenever UpdateMapping is called.
 */
using UnityEngine;


public class TileMapping : MonoBehaviour {

	private	MaterialPropertyBlock	_block;

	[SerializeField]
	private	float					size		= 1.0f;
	public	float					Size		{ 
		get { return size; }
		set { size	= value; }
	}

	[SerializeField]
	private	float					tileSize	= 2.0f;
	public	float					TileSize		{ 
		get { return tileSize; }
		set { tileSize	= value; }
	}

	void OnEnable() {
		UpdateMapping();
	}

	public void UpdateMapping() {
		if (_block == null) {
			_block				= new MaterialPropertyBlock();
		}
		GetComponent<Renderer>().GetPropertyBlock(_block);
		Vector3				pos	= transform.position;
		// With x 4, tileSize 2 and size 1, the vector is (2, y/2, 1, 1): xy is the position in
		// tile units, and zw is the reciprocal of size.
		_block.AddVector("Mapping", new Vector4(pos.x / tileSize / size, pos.y / tileSize / size, 1.0f / size, 1.0f / size));
		GetComponent<Renderer>().SetPropertyBlock(_block);
	}
}
