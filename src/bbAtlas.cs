/*
 * Asset pairing an atlas texture with named regions, each a UV rectangle whose four corner UVs are
 * cached and rebuilt after the rectangle changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class bbAtlas : ScriptableObject {

	public Texture2D			atlasTexture;
	public List<Region>			regions;

	[System.Serializable]
	public class Region {
		public string name;

		[SerializeField]
		private Rect	_uvRect;
		public Rect		uvRect {
			get { return _uvRect; }
			set { _uvRect = value; _uvs = null; }
		}

		[SerializeField]
		private Vector2[] _uvs;
		public Vector2[] uvs {
			get {
				// Corners run top-left, top-right, bottom-right, bottom-left, and a cache shorter
				// than four entries is rebuilt too.
				if (_uvs == null || _uvs.Length < 4)
					_uvs = new Vector2[] {
						new Vector2(uvRect.xMin, uvRect.yMax),
						new Vector2(uvRect.xMax, uvRect.yMax),
						new Vector2(uvRect.xMax, uvRect.yMin),
						new Vector2(uvRect.xMin, uvRect.yMin)
					};

				return _uvs;
			}
		}

		/// <summary>
		/// Maps a 0..1 UV into the region, so a rect at (0.5, 0) of size 0.5 maps (1, 1) to (1,
		/// 0.5).
		/// </summary>
		public Vector2 OffsetUV(Vector2 uv) {
			return uvRect.min + new Vector2(uv.x * uvRect.width, uv.y * uvRect.height);
		}
	}

}
