/*
 * Turns the cells of the selected tile cluster into prefabs spawned under this object, and keeps
 * them in step as cells are added or removed. Basic tile types spawn one prefab per cell, at the
 * cell's centre. Half-tile types spawn one prefab per grid corner, chosen from the four cells
 * around that corner. AddCell and RemoveCell mark the touched cell dirty through UpdateCell, so
 * BuildTileMap and DestroyTileMap rebuild only the tiles near dirty references before the list is
 * cleared. Building reads tileCells, which StartEditorMode and Start point at the current
 * cluster's list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BBTileMap : MonoBehaviour {

	public int				cellXCount	= 10;
	public int				cellYCount	= 10;
	public int				cellZCount	= 1;
	/// <summary>
	/// Index (0, 1 or 2) of the position component that the gizmos compare with activePlane to fade
	/// cells that lie off the active plane.
	/// </summary>
	public int				axis		= 1;
	public Vector3			cellSize	= Vector3.one;
	[NamedToggle("Exit Edit Mode", "Enter Edit Mode", false, 16, FontStyle.Bold)] public bool edit = false;

	public int				centerX			= 0;
	public int				centerY			= 0;
	public int				centerZ			= 0;
	public bool				respectCounts	= false;
	public int				activePlane		= 0;

	[SerializeField]
	protected List<BBTileClusterSet>	tileClusterSets;
	[SerializeField]
	protected BBTileSetGroup			tileSets;
	public List<BBTileClusterSet>	TileClusterSets { get { return tileClusterSets; } }
	public List<BBTileSet>			TileSets { get { return tileSets.TileSets; } }

	public bool				currentClusterSetOnAwake	= false;
	[SerializeField]
	private int				currentTileClusterSet		= 0;
	[SerializeField]
	private int				currentTileCluster			= 0;

	public BBTileClusterSet currentClusterSet { 
		get {
			if (tileClusterSets == null || tileClusterSets.Count == 0) {
				return null;
			}
			// Clamps the index and stores it back, so an out-of-range value is fixed for good: for
			// example, 5 with three sets becomes 2.
			currentTileClusterSet = Mathf.Clamp(currentTileClusterSet, 0, tileClusterSets.Count - 1);
			return tileClusterSets[currentTileClusterSet];
		}
	}


	public BBTileCluster currentCluster {
		get {
			BBTileClusterSet clusterSet = currentClusterSet;
			if (clusterSet == null || clusterSet.clusters == null || clusterSet.clusters.Count == 0) {
				return null;
			}
			// Same clamp-and-store for the cluster index, within the selected set's clusters.
			currentTileCluster = Mathf.Clamp(currentTileCluster, 0, clusterSet.clusters.Count - 1);
			return clusterSet.clusters[currentTileCluster];
		}
	}

	/// <summary>
	/// The cell list the build reads. StartEditorMode and Start point it at the list bbTileMap
	/// returns, so cells added through bbTileMap are seen by the build.
	/// </summary>
	public List<BBTileCell>	tileCells;

	/// <summary>
	/// Cells of the current cluster, or null when there is no set, the set has no cluster list, or
	/// that list is empty.
	/// </summary>
	public List<BBTileCell> bbTileMap { 
		get { 
			BBTileCluster cluster	= currentCluster;
			if (cluster == null) {
				return null;
			}
			return cluster.cells;
		}
	}

	[SerializeField]
	private List<TileLeaf>	tiles;
	[NonSerialized]
	public  List<BBGridReference>	dirtyTiles;

	public bool debug	= false;

	public void UpdateTiles() {
	}
		
	void Update() {
		UpdateTiles();
	}

	void Start() {
		// Builds only in play mode, only when the flag is set, and only when no tiles were
		// serialized.
		if (	Application.isPlaying && 
				currentClusterSetOnAwake &&
				(tiles == null || tiles.Count == 0))
		{
			tileCells = bbTileMap;
			BuildTileMap();
		}
	}

	public void BuildTileMap() {

		if (tiles == null) {
			tiles = new List<TileLeaf>();
		}

		// Destroying first means a full build starts from an empty tiles list. A partial build
		// keeps every tile that does not touch a dirty reference.
		DestroyTileMap();

		// With debug on, a partial rebuild stops here once the dirty tiles have been removed, so
		// they are not replaced.
		if (dirtyTiles != null && dirtyTiles.Count > 0 && debug) {
			dirtyTiles	= null;
			return;
		}

		List<TileLeaf>	newTiles	= new List<TileLeaf>();

		for (int iTileCell=0; iTileCell < tileCells.Count; iTileCell++) {

			if (tileCells.Count <= iTileCell) {
				Debug.Log(string.Format("TileCell {0} is out of range [{1}] in {2}", iTileCell, tileCells.Count, name));
				break;
			}

			// A cell whose tile set or tile type index is out of range is logged and skipped
			// rather than indexed.
			if (tileSets.Count <= tileCells[iTileCell].tileSet) {
				Debug.Log(string.Format("TileSet {0} is out of range[{1}] in {2}", tileCells[iTileCell].tileSet, tileSets.Count, name));
				continue;
			}

			if (tileSets[tileCells[iTileCell].tileSet].Tiles.Count <= tileCells[iTileCell].tileType) {
				Debug.Log(string.Format("Tile {0} is out of range[{1}] in {2}.{3}.{4} [{5}]", tileCells[iTileCell].tileType, tileSets[tileCells[iTileCell].tileSet].Tiles.Count, name, tileSets.name, tileSets[tileCells[iTileCell].tileSet].name, tileCells[iTileCell].gridReference));
				continue;
			}

			// Only Basic types are placed per cell. HalfTile types are handled by the corner pass
			// below.
			if (tileSets[tileCells[iTileCell].tileSet].Tiles[tileCells[iTileCell].tileType].tileSetType != BBTileSetType.Basic) {
				continue;
			}

			// In a partial rebuild, only the dirty cells themselves are recreated, as only their tiles were removed.
			if (dirtyTiles != null && dirtyTiles.Count > 0 && dirtyTiles.Find(
				delegate(BBGridReference d) {
					return tileCells[iTileCell].gridReference.Adjacent(d, 0);
				}
			) == null) {
				continue;
			}

			// For Basic types GetTile ignores its argument and returns the first definition, so 15
			// has no effect here. The cell's tileVariant picks the prefab, with -1 meaning random.
			// The position is the cell centre: cell (2,3,0) with cellSize 1 lands at local (2.5,
			// 3.5, 0.5).
			newTiles.Add(
				new TileLeaf(
					tileSets[tileCells[iTileCell].tileSet].Tiles[tileCells[iTileCell].tileType].GetTile(15).GetVariant(tileCells[iTileCell].tileVariant),
					transform,
					Vector3.Scale(cellSize, tileCells[iTileCell].position + Vector3.one * 0.5f),
					Quaternion.identity,
					cellSize * 2f,
					new List<BBGridReference>(
						new BBGridReference[] { tileCells[iTileCell].gridReference }
					),
					this,
					tileCells[iTileCell]
				)
			);
		}

		// Second pass: each HalfTile type is placed on the corners between cells rather than on
		// the cells themselves.
		for (int iTileSet=0; iTileSet < TileSets.Count; iTileSet++) {
			BBTileSet setType			= TileSets[iTileSet];
			for (int iTileType=0; iTileType < setType.Tiles.Count; iTileType++) {
				BBTileTypeDefinition	tileType		= setType.Tiles[iTileType];
				if (tileType.tileSetType != BBTileSetType.HalfTile) {
					continue;
				}

				// Collects the cells of this exact set and type, because the corner hash counts
				// only neighbours of the same type.
				List<BBTileCell>	sameTileCells		= tileCells.FindAll(t=> { return t.tileSet == iTileSet && t.tileType == iTileType && tileType.tileSetType == BBTileSetType.HalfTile; });
				if (sameTileCells.Count == 0) {
					continue;
				}

				// The scan range spans cells of every type, widened by one so that corners on the
				// outer edge are visited. For cells with x from 0 to 2, minX becomes -1 and maxX
				// 3, so x runs from -1 to 2 and each corner looks at columns x and x+1.
				int					minX				= 1000000;
				int					minY				= 1000000;
				int					maxX				= -1000000;
				int					maxY				= -1000000;
				tileCells.ForEach(t=> { 
					minX = Mathf.Min(minX, t.x); 
					maxX = Mathf.Max(maxX, t.x);
					minY = Mathf.Min(minY, t.y); 
					maxY = Mathf.Max(maxY, t.y);
				});

				minX--;
				minY--;
				maxX++;
				maxY++;

				List<int>			offsetIndices		= new List<int>();
				for (int y=minY; y < maxY; y++) {
					for (int x=minX; x < maxX; x++) {
						offsetIndices.Clear();
						offsetIndices.Add(sameTileCells.FindIndex(t=>t.x == x && t.y == (y+1) )); // top left
						offsetIndices.Add(sameTileCells.FindIndex(t=>t.x == (x+1) && t.y == (y+1) )); // top right
						offsetIndices.Add(sameTileCells.FindIndex(t=>t.x == x && t.y == y )); // bottom left
						offsetIndices.Add(sameTileCells.FindIndex(t=>t.x == (x+1) && t.y == y )); // bottom right
						// Each neighbour that is present sets its bit: 1 top left, 2 top right, 4
						// bottom left, 8 bottom right. A lone cell at (x+1, y) gives 8, and all
						// four cells give 15.
						int				adjacencyHash	= 0;
						for (int iOffset=0; iOffset < offsetIndices.Count; iOffset++) {
							if (offsetIndices[iOffset] < 0) {
								continue;
							}
							adjacencyHash |= (1 << iOffset);
						}
						offsetIndices.RemoveAll(r=>r < 0);

						// Definitions are looked up by this hash, and a pattern with no matching
						// definition spawns nothing.
						BBTileCellDefinition	cellDefinition = tileType.GetTile(adjacencyHash);
						if (cellDefinition == null) {
							continue;
						}

						// The four cells sharing this corner, all at z 0. The leaf keeps them so
						// that a partial destroy can find it.
						List<BBGridReference>	grid				= new List<BBGridReference>(
																new BBGridReference[] {
																new BBGridReference(x, y, 0),
																new BBGridReference((x+1), y, 0),
																new BBGridReference((x+1), (y+1), 0),
																new BBGridReference(x, (y+1), 0),
							});


						// In a partial build, a corner tile is rebuilt only if one of its four
						// cells passes the Adjacent test against some dirty reference.
						if (dirtyTiles != null && dirtyTiles.Count > 0) {
							bool updateTile = false;
							for (int iTile=0; iTile < dirtyTiles.Count; iTile++) {
								if (grid.FindIndex(c=>c.Adjacent(dirtyTiles[iTile], 0)) >= 0) {
									updateTile = true;
								}
							}

							if (!updateTile) {
								continue;
							}
						}

						// Always uses the first variant of the matched definition. Point (x+1,
						// y+1) is the corner shared by the four cells: with cellSize 1 and x = y =
						// 0 it sits at local (1, 1, 0.5). No cell is passed, so no cell id is
						// linked.
						newTiles.Add(
							new TileLeaf(
								cellDefinition.GetVariant(0),
								transform,
								Vector3.Scale(
									cellSize, 
									new Vector3(x, y, -0.5f) + Vector3.one // half a step back
								),
								Quaternion.identity,
								cellSize * 2f,
								grid,
								this,
								null
							)
						);
					}
				}
			}
		}
		// New leaves are instantiated only after both passes, then appended to the kept tiles.
		if (newTiles.Count > 0) {

			foreach( var t in newTiles ) {
				t.Initialize();
			}

			tiles.AddRange(newTiles);
		}
		// Pushes stored cell data into the BBTileInstance components, including child objects, of
		// every leaf whose cell is found. This covers leaves kept from earlier builds; ApplyCells
		// works in the reverse direction.
		foreach (var tile in tiles) {
			BBTileCell	cell	= tile.cell;
			if (cell != null) {
				var components	= tile.tile.GetComponentsInChildren<BBTileInstance>(true);
				foreach(var component in components) {
					component.Deserialize(cell);
				}
			}
		}

		dirtyTiles		= null;
	}

	/// <summary>
	/// The partial path destroys tiles that have no cell references, and tiles whose references
	/// pass Adjacent against a dirty one. Otherwise every tile is destroyed, and in the editor so
	/// is every child of this transform.
	/// </summary>
	public void DestroyTileMap() {
		if (dirtyTiles != null && dirtyTiles.Count > 0) {
			tiles.RemoveAll(t=>t == null);
			for (int iTile=0; iTile < tiles.Count; iTile++) {
				foreach(BBGridReference d in dirtyTiles) {

					if (d.z <= Int32.MinValue) {
						Debug.Log(d);
					}
					if (tiles[iTile] != null) {
						if (tiles[iTile].cellReference == null)  {
							Remove(tiles[iTile].tile);
						} else if (tiles[iTile].cellReference.FindIndex(c=>c.Adjacent(d, 0)) >= 0) {
							Remove(tiles[iTile].tile);
						} else {
							// not a neighbor
						}
					}
				}
			}
			// Drops leaves whose GameObject now compares equal to null.
			tiles.RemoveAll(t=>t.tile == null);
			return;
		}

		if (tiles != null) {
			tiles.RemoveAll(t=>t == null);
			tiles.ForEach(t=>Remove(t.tile));
			tiles.Clear();
		}
		if (Application.isEditor) {
			// Children are collected into a list first, so the transform's children are not
			// destroyed while they are being enumerated.
			var iter = transform.GetEnumerator();
			List<GameObject> list = new List<GameObject>();
			while (iter.MoveNext()) {
				list.Add((iter.Current as Transform).gameObject);
			}
			list.ForEach(go => {
				// Clears the DontSaveInEditor flag that Initialize set on tile transforms before
				// the object is removed.
				go.transform.hideFlags = HideFlags.None;
				Remove(go);
			});
		}
	}

	/// <summary>
	/// Marks the cell at (x, y, z) in tileCells as dirty, runs the callback, then rebuilds around
	/// that cell. The reference is recorded before the callback, so a removal callback still leaves
	/// the removed cell's neighbourhood dirty. A cell missing from tileCells, including when
	/// tileCells is null, triggers no rebuild.
	/// </summary>
	void UpdateCell(int x, int y, int z, System.Action callback=null) {
		if (dirtyTiles == null) {
			dirtyTiles	= new List<BBGridReference>();
		}
		BBTileCell cell		= tileCells == null ? null : tileCells.Find(t=>t.x == x && t.y == y && t.z == z);
		if (cell != null) {
			dirtyTiles.Add(cell.gridReference);
		}

		if (callback != null) {
			callback();
		}

		if (dirtyTiles.Count > 0) {
			BuildTileMap();
		}
		dirtyTiles = null;
	}

	/// <summary>
	/// Copies component state back into each tile's cell through Serialize, reading only components
	/// on the tile's root object.
	/// </summary>
	public void ApplyCells() {
		for(int i=0; i < tiles.Count; i++) {
			if (tiles[i].cell == null) {
				continue;
			}
			BBTileInstance[] components	= tiles[i].tile.GetComponents<BBTileInstance>();
			for (int iBehaviours=0; iBehaviours < components.Length; iBehaviours++) {
				components[iBehaviours].Serialize(tiles[i].cell);
			}
		}
	}

	public void AddCell(int x, int y, int z, int tileSet, int tileType, int tileVariant) {
		// With respectCounts on, coordinates outside the box are ignored. For cellXCount 10 and
		// centerX 5, x must lie between -5 and 4.
		if (respectCounts) {
			if (	x >= cellXCount - centerX || 
					y >= cellYCount - centerY ||
					z >= cellZCount - centerZ ||
					x < - centerX || 
					y < - centerY ||
					z < - centerZ )
				{
				return;
			}
		}

		if (bbTileMap == null) {
			Debug.LogError("Tile Cluster is null");
			return;
		}
		// Updates the cell already at these coordinates or creates one, so adding over an existing
		// cell replaces its tile.
		BBTileCell cell	= bbTileMap.Find(c=>c.x == x && c.y == y && c.z == z);
		if (cell == null) {
			cell		= new BBTileCell(x, y, z);
			bbTileMap.Add(cell);
		}
		cell.tileSet		= tileSet;
		cell.tileType		= tileType;
		cell.tileVariant	= tileVariant;
		UpdateCell(x, y, z);
	}

	public void RemoveCell(int x, int y, int z) {
		BBTileCell	cell	= bbTileMap.Find(c=>c.x == x && c.y == y && c.z == z);
		if (cell == null) {
			return;
		}
		// The cell leaves the cluster inside the callback: after its reference is marked dirty and
		// before the rebuild.
		UpdateCell(x, y, z, ()=>bbTileMap.RemoveAll(c=>c==cell));
	}

	/// <summary>
	/// Points tileCells at the current cluster's list and builds it. EndEditorMode destroys the
	/// tiles and unlinks the list.
	/// </summary>
	public void StartEditorMode() {
		tileCells = bbTileMap;
		BuildTileMap();
	}

	public void EndEditorMode() {
		DestroyTileMap();
		tileCells = null;
	}

	/// <summary>
	/// One spawned tile: the prefab and placement to use, the grid references it covers, and the
	/// cell id that links it back to its cell.
	/// </summary>
	[Serializable]
	public class TileLeaf {

		public TileLeaf(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation, Vector3 size, List<BBGridReference> cellReference, BBTileMap map, BBTileCell cell) {
			// Position and rotation arrive local to the parent and are stored in world space. The
			// bounds are centred there with the given size.
			position								= parent.TransformPoint(position);
			rotation								= parent.rotation * rotation;
			bounds									= new Bounds(position, size);
			this.parent								= parent;
			this.prefab								= prefab;
			this.position							= position;
			this.rotation							= rotation;
			this.cellReference						= cellReference;
			this.map								= map;
			if (cell != null) {
				this.guid							= cell.cellID;
			} else {
				this.guid							= string.Empty;
			}
		}

		public Bounds		bounds;
		public GameObject	prefab;

		public Transform parent;
		[SerializeField]
		protected GameObject _tile;
		public GameObject tile { 
			get {
				return _tile;
			}
			set {
				_tile	= value;
			}
		}

		public Vector3		position;
		public Quaternion	rotation;
		public BBTileMap	map;
		public string		guid;
		/// <summary>
		/// Looked up by id in the map's current cluster on every access, so it is null once the
		/// cell is removed or the cluster changes.
		/// </summary>
		public BBTileCell	cell {
			get {
				return map.bbTileMap.Find(
					delegate(BBTileCell t) { return t.cellID == guid;}
				);
			}
		}
		public List<BBGridReference>	cellReference;

		/// <summary>
		/// Instantiates the prefab only once; later calls just re-place the existing object under
		/// the parent. DontSaveInEditor keeps the spawned objects out of saved scenes.
		/// </summary>
		public void Initialize () {
			if (tile == null) {
				tile							= (GameObject)GameObject.Instantiate(prefab, position, rotation);
			}
			tile.transform.parent				= parent;
			tile.transform.position				= position;
			tile.transform.rotation				= rotation;
			tile.transform.hideFlags			= HideFlags.DontSaveInEditor;
		}

		/// <summary>
		/// Grows the bounds' size by 0.5 on each axis before testing. Returns true only when this
		/// call instantiates the tile, not when the tile already existed.
		/// </summary>
		public bool TestVisibility(Plane[] planes) {
			Bounds		b		= new Bounds(bounds.center, bounds.size);
			b.Expand(0.5f);
			if (GeometryUtility.TestPlanesAABB(planes, b)) {
				if (tile == null) {
					Initialize();
					return true;
				}
			}
			return false;
		}

		public void Draw(){
			Gizmos.color		= Color.green;
			Gizmos.DrawWireCube(bounds.center, bounds.size);
		}

	}

	/// <summary>
	/// Quadtree node over x and y: each level halves width and height but keeps the full z size.
	/// Depth 1 on size (8,8,2) yields four children of size (4,4,2), centred 2 units off on x and
	/// y.
	/// </summary>
	[Serializable]
	public class TileBranch {
		public Bounds						bounds;
		public bool							visible { get; protected set; }
		public List<TileBranch>				tileBranches;
		public List<TileLeaf>				tileLeaves;
		public TileBranch(Vector3 position, Vector3 size, int depth) {
			bounds								= new Bounds(position, size);
			if (depth > 0) {
				Vector3 s						= new Vector3(size.x * 0.5f, size.y * 0.5f, size.z);
				tileBranches					= new List<TileBranch>();
				tileBranches.Add(
					new TileBranch(
						position + new Vector3(size.x * -0.25f, size.y *  0.25f, 0f), 
						s,
						depth - 1
					)
				);
				tileBranches.Add(
					new TileBranch(
						position + new Vector3(size.x *  0.25f, size.y *  0.25f, 0f), 
						s,
						depth - 1
					)
				);
				tileBranches.Add(
					new TileBranch(
						position + new Vector3(size.x *  0.25f, size.y * -0.25f, 0f), 
						s,
						depth - 1
					)
				);
				tileBranches.Add(
					new TileBranch(
						position + new Vector3(size.x * -0.25f, size.y * -0.25f, 0f), 
						s,
						depth - 1
					)
				);
			}
		}

		public void Draw(){
			// The branch's own box is drawn only when it is marked visible and has children that
			// are all marked visible, so a childless branch never draws its own box.
			if (IsVisible() && visible) {
				Gizmos.color				= Color.yellow;
				Gizmos.DrawWireCube(bounds.center, bounds.size * 0.99f);
			}
			if (tileLeaves != null && tileLeaves.Count > 0) {
				foreach(TileLeaf tileBranch in tileLeaves) {
					tileBranch.Draw();
				}
			}
			if (tileBranches != null && tileBranches.Count > 0) {
				foreach(TileBranch tileBranch in tileBranches) {
					tileBranch.Draw();
				}
			}
		}

		/// <summary>
		/// Removes the leaf from every node below this one, destroying its GameObject wherever it
		/// is found.
		/// </summary>
		public void RemoveTile(TileLeaf tile) {
			if (tileBranches != null) {
				for(int i=0; i < tileBranches.Count; i++) {
					tileBranches[i].RemoveTile(tile);
				}
			}
			if (tileLeaves != null) {
				for(int i=0; i < tileLeaves.Count; i++) {
					if (tileLeaves[i] == tile) {
						BBTileMap.Remove(tile.tile);
					}
				}
				tileLeaves.RemoveAll(t=>t == tile);
			}
		}

		/// <summary>
		/// Stores the leaf in the first child whose bounds hold its position, or in this node if it
		/// has no children. Returns false when the position lies outside.
		/// </summary>
		public bool AddTile(TileLeaf tile) {
			if (bounds.Contains(tile.position)) {
				if (tileBranches != null && tileBranches.Count > 0) {
					foreach(TileBranch branch in tileBranches) {
						if (branch.AddTile(tile)) {
							return true;
						}
					}
				} else {
					if (tileLeaves == null) {
						tileLeaves				= new List<TileLeaf>();
					}
					tileLeaves.Add(tile);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Marks visible nodes and lets their leaves instantiate on first sight. A branch out of
		/// view clears the flags of its subtree but destroys no leaves.
		/// </summary>
		public bool TestVisibility(Plane[] planes) {
			if (GeometryUtility.TestPlanesAABB(planes, bounds)) {
				visible			= true;
				if (tileBranches != null && tileBranches.Count > 0) {
					foreach(TileBranch tileBranch in tileBranches) {
						tileBranch.TestVisibility(planes);
					}
				}
				if (tileLeaves != null && tileLeaves.Count > 0) {
					foreach(TileLeaf tileLeaf in tileLeaves) {
						tileLeaf.TestVisibility(planes);
					}
				}

			} else {
				Invisible();
			}
			return visible;
		}

		public bool IsVisible () {
			if (tileBranches != null && tileBranches.Count > 0) {
				return tileBranches.TrueForAll(t=>t.visible);
			}
			return false;
		}

		public void Invisible() {
			visible						= false;
			if (tileBranches != null && tileBranches.Count > 0) {
				foreach(TileBranch tileBranch in tileBranches) {
					tileBranch.Invisible();
				}
			}
		}

		/// <summary>
		/// Recursively destroys the leaf objects and empties every list, but leaves the bounds in
		/// place.
		/// </summary>
		public void Clear() {
			if (tileBranches != null) {
				for (int i=0; i < tileBranches.Count; i++) {
					tileBranches[i].Clear();
				}
				tileBranches.Clear();
			}
			if (tileLeaves != null) {
				for(int i=0; i < tileLeaves.Count; i++) {
					BBTileMap.Remove(tileLeaves[i].tile);
				}
				tileLeaves.Clear();
			}
		}
	}

	void OnValidate() {
	}

	/// <summary>
	/// Debug only, outside play mode: draws each cell of the current cluster with its type's shape
	/// and colour. Cells whose position on axis equals activePlane get full alpha; all others get
	/// 0.25.
	/// </summary>
	void OnDrawGizmos() {
		if (!debug) {
			return;
		}

		if (bbTileMap != null && !Application.isPlaying) {
			Gizmos.matrix		= transform.localToWorldMatrix;
			for(int i=0; i < bbTileMap.Count; i++) {
				Color		c		= tileSets[bbTileMap[i].tileSet].Tiles[bbTileMap[i].tileType].debugColor;
				c.a = bbTileMap[i].position[axis] == activePlane ? 1.0f : .25f;
				Gizmos.color		= c;
				switch(TileSets[bbTileMap[i].tileSet].Tiles[bbTileMap[i].tileType].debugDrawType) {
				case DebugDrawType.Box:
					Gizmos.DrawCube(Vector3.Scale(cellSize, bbTileMap[i].position + Vector3.one * 0.5f), cellSize * TileSets[bbTileMap[i].tileSet].Tiles[bbTileMap[i].tileType].debugSize);
					break;
				case DebugDrawType.WireBox:
					Gizmos.DrawWireCube(Vector3.Scale(cellSize, bbTileMap[i].position + Vector3.one * 0.5f), cellSize * TileSets[bbTileMap[i].tileSet].Tiles[bbTileMap[i].tileType].debugSize);
					break;
				// Sphere shapes use debugSize directly as the radius, unscaled by cellSize.
				case DebugDrawType.Sphere:
					Gizmos.DrawSphere(Vector3.Scale(cellSize, bbTileMap[i].position + Vector3.one * 0.5f), TileSets[bbTileMap[i].tileSet].Tiles[bbTileMap[i].tileType].debugSize);
					break;
				case DebugDrawType.WireSphere:
					Gizmos.DrawWireSphere(Vector3.Scale(cellSize, bbTileMap[i].position + Vector3.one * 0.5f), TileSets[bbTileMap[i].tileSet].Tiles[bbTileMap[i].tileType].debugSize);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Uses Destroy in play mode and DestroyImmediate elsewhere, since Destroy cannot be used in
	/// edit mode.
	/// </summary>
	private static void Remove(UnityEngine.Object obj) {
		if (Application.isPlaying) {
			Destroy(obj);
		} else {
			DestroyImmediate(obj);
		}
	}
}
