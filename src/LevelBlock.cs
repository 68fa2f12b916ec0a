/*
 * Builds the render and collision meshes of a rectangular level block from tile pieces supplied by
 * its block data. It then bends the meshes with profile and shape curves and hands them to the
 * object's MeshFilter and MeshCollider. UpdateMesh is the entry point: it makes sure the
 * components exist, runs the private builder once per enabled mesh kind and notifies linked child
 * behaviours. Last, ProcessMesh lets modifiers and callbacks edit the assigned meshes. The builder
 * lays out a grid of corners, edges and center tiles, marks feature tiles in a group grid, copies
 * and UV-maps each piece through MappedMesh, combines the pieces and then reshapes the vertices.
 * The bake callbacks swap in externally baked meshes and disable the component so rebuilding stops
 * until release.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Edit-mode execution lets Start and OnEnable rebuild the mesh and colors in the editor as well as
/// in play mode.
/// </summary>
[ExecuteInEditMode]
public class LevelBlock : MonoBehaviour, IMeshBakable {
	[InspectorNote("Block Data")]
	public LevelBlockData data;
	[InspectorNote("Block Size")]
	public float width;
	public float height;
	public float tileMapAngle;

	/// <summary>
	/// Zero leaves the center column or row count unlimited; a positive value caps it, and the
	/// capped tiles are then stretched to fill the block.
	/// </summary>
	[InspectorNote("Tile Limits")]
	public int maxXTiles = 0;
	public int maxYTiles = 0;

	/// <summary>
	/// featureCount is only used by random placement: it is the number of placements tried per
	/// build, each of which can spread over neighbouring cells.
	/// </summary>
	[InspectorNote("Features")]
	[Range(0,20)]
	public int featureCount = 0;
	/// <summary>
	/// When set, feature limits and position are fractions from -1 to 1 of the half width and half
	/// height; otherwise they are local units from the block center.
	/// </summary>
	[NamedToggle("Normalized Placement", "Absolute Placement", true)]
	public bool normalizedFeatures;
	public List<LevelBlockFeature> features;

	[InspectorNote("Shape")]
	public CurveType curveType;
    public AnimationCurve curve;
    public bool constantCrossSection = false;

    [InspectorNote("Profile")]
    [Header("Right Profile")]
    public CatmullRomCurve rightProfileCurve;
    public bool useRightProfile = false;
    [Header("Left Profile")]
    public CatmullRomCurve leftProfileCurve;
    public bool useLeftProfile = false;
    [Header("Top Profile")]
    public CatmullRomCurve topProfileCurve;
    public bool useTopProfile = false;
    [Header("Bottom Profile")]
    public CatmullRomCurve bottomProfileCurve;
    public bool useBottomProfile = false;
    public bool useDepthProfile = false;
    [HideInInspector]
    public AnimationCurve depthProfile;
    public CatmullRomCurve depthProfileCurve;
    [HideInInspector]
    public AnimationCurve depthProfileAcross;
    public CatmullRomCurve depthProfileAcrossCurve;

    public List<LevelBlockModifier> modifiers;

	/// <summary>
	/// Nine bits in a 3 by 3 layout read by TestFlags: 1 top-left corner, 2 top edge, 3 top-right
	/// corner, 4 left edge, 5 center, 6 right edge, 7 bottom-left corner, 8 bottom edge, 9
	/// bottom-right corner; 0x1ff sets all nine, and zero turns the render mesh off entirely.
	/// </summary>
	[FlagInteger(9, 3, 3)]
	public int rendererFlags = 0x1ff;
	/// <summary>
	/// Same layout for the collision mesh; zero turns collision off.
	/// </summary>
	[FlagInteger(9, 3, 3)]
	public int colliderFlags = 0x1ff;
	/// <summary>
	/// Seeds UnityEngine.Random during each build, so random feature placement repeats for the same
	/// seed.
	/// </summary>
	public int randomSeed = 12345;

  [ColorUsage(true, true, 0f, 2f, 0f, 2f)]
  [InspectorNote("Block Color")]
	public Color color = Color.white;
	public Color alternateColor = Color.grey;
	public Color alternateColor2 = Color.white;
  public Color faceColor = Color.black;
  public bool overrideMaterialColors = true;

  /// <summary>
  /// tileMapSize is the number of tile units one texture repeat spans; MappedMesh divides UVs by
  /// it, so 8 maps eight tiles across the texture.
  /// </summary>
  [InspectorNote("Texture Mapping")]
  public float tileMapSize = 8;
  public Vector2 tileMapOffset = Vector2.zero;
  /// <summary>
  /// centerTileSize multiplies the data's tile size to give the target center tile width;
  /// LocalTileSize treats values under 1 as 1.
  /// </summary>
  [Range(1,10)]
  public float centerTileSize = 1;
  /// <summary>
  /// edgeTileSize multiplies the tile size to give the border thickness through EdgeTileSize;
  /// corner and edge pieces also use this raw value as their scale.
  /// </summary>
  [Range(0.1f,5)]
  public float edgeTileSize = 1;

  /// <summary>
  /// depth is the Z scale of every piece; MappedMesh also stretches UVs outside 0..1 by it.
  /// </summary>
  [Range(1,50)]
  public float depth = 1;

  public bool randomFeatures = true;
 	public bool normalizedCurve = true;
	public float curvePower = 1;
	public float rightProfilePower = 1;
	public float rightProfileSkin = 1;
	public float leftProfilePower = 1;
	public float leftProfileSkin = 1;
	public float topProfilePower = 1;
	public float topProfileSkin = 1;
	public float bottomProfilePower = 1;
	public float bottomProfileSkin = 1;
	public float depthProfilePower = 1;
	public float depthProfileAcrossPower = 1;
	public float depthProfileSkin = 1;

  [InspectorNote("Modifiers")]
  public bool useModifiers = true;

  /// <summary>
  /// Holds the render mesh that UpdateMesh builds and reuses, or the baked replacement after
  /// OnBaked.
  /// </summary>
  [SerializeField, InspectorNote("References", "Here be dragons")]
  private Mesh _mesh;
  [SerializeField]
  private Mesh _collisionMesh;
  [SerializeField]
  private MeshCollider meshCollider;
  [SerializeField]
  private MeshFilter meshFilter;
  /// <summary>
  /// bake gates OnBake, OnBaked and OnRelease; when it is false the block takes no part in baking.
  /// </summary>
  [SerializeField]
  private bool bake;

  public enum CurveType {
    None,
    Horizontal,
    Vertical
  }

  /// <summary>
  /// Not serialized, so it reads 0 after each load or copy; UpdateMesh compares it with the live
  /// instance ID and drops both mesh references when they differ, forcing fresh Mesh objects.
  /// </summary>
  private int gameObjectId;
  /// <summary>
  /// Per-piece mesh copies made by MappedMesh during one build, destroyed right after combining.
  /// </summary>
  private List<Mesh> disposableMeshes;
  private List<Ray> rays = new List<Ray>();
  private MeshRenderer meshRenderer;
  private List<ILevelBlockLink> _levelBlockLinks;

	/// <summary>
	/// Receives the block transform and the finished mesh just before that mesh is assigned to its
	/// component.
	/// </summary>
	public delegate void OnProcess(Transform transform, Mesh mesh);

	public OnProcess onProcessedRenderMesh;
	public OnProcess onProcessedCollider;

	public bool renderable { get { return rendererFlags > 0; } }
	public bool collidable { get { return colliderFlags > 0; } }

	/// <summary>
	/// The four block corners in world space at local z 0, ordered bottom-left, bottom-right,
	/// top-left, top-right.
	/// </summary>
	public Vector3[] corners {
		get {
			Vector3[] positions = new Vector3[4];
			positions[0] = transform.TransformPoint(new Vector3(width * -0.5f, height * -0.5f, 0));
			positions[1] = transform.TransformPoint(new Vector3(width * 0.5f, height * -0.5f, 0));
			positions[2] = transform.TransformPoint(new Vector3(width * -0.5f, height * 0.5f, 0));
			positions[3] = transform.TransformPoint(new Vector3(width * 0.5f, height * 0.5f, 0));
			return positions;
		}
	}

	/// <summary>
	/// Base tile size from the block data, or 0 when no data is assigned; the builder returns
	/// before using it when data is missing.
	/// </summary>
	public float tileSize {
		get {
			if (data != null) {
				return data.TileSize;
			} else {
				return 0;
			}
		}
	}

	/// <summary>
	/// Target center tile size: for example, tile size 2 with centerTileSize 1.5 gives 3. The
	/// builder then resizes tiles to fit exactly.
	/// </summary>
	public float LocalTileSize {
		get {
			return tileSize * Mathf.Max(1, centerTileSize);
		}
	}

	/// <summary>
	/// Border thickness in local units, never below a tenth of the tile size; tile size 2 with
	/// edgeTileSize 0.5 gives 1.
	/// </summary>
	public float EdgeTileSize {
		get {
			return tileSize * Mathf.Max(0.1f, edgeTileSize);
		}
	}

	public Mesh mesh {
		get { return _mesh; }
	}

	public Mesh collisionMesh {
		get { return _collisionMesh; }
	}

  /// <summary>
  /// Collects every ILevelBlockLink on this object and its children, inactive ones included, and
  /// caches the list. An empty cache is rebuilt on each read, so blocks without links rescan every
  /// time.
  /// </summary>
  public List<ILevelBlockLink> levelBlockLinks {
    get {
      if(_levelBlockLinks == null || _levelBlockLinks.Count == 0) {
        _levelBlockLinks = new List<ILevelBlockLink>();

        ILevelBlockLink link;

        foreach(var behaviour in GetComponentsInChildren<MonoBehaviour>(true)) {
          link = behaviour as ILevelBlockLink;
          if(link != null) {
            _levelBlockLinks.Add(link);
          }
        }
      }

      return _levelBlockLinks;
    }
  }

	// Use this to detect if a flag (bit) is set on an integer.
	public static bool TestFlags(int flags, int test) {
		// Tests a 1-based bit number. Shift binds looser than subtraction, so test 1 checks bit 0
		// and test 9 checks 0x100.
		return (flags & (1 << test - 1)) > 0;
	}

	static void DestroyMesh(UnityEngine.Object obj) {
		if (Application.isPlaying) {
			UnityEngine.Object.Destroy(obj);
		} else {
		}
	}

  /// <summary>
  /// Hands over the render mesh (flagged true) and then the collision mesh (flagged false); OnBaked
  /// reads the results back by the same indices.
  /// </summary>
  public BBMeshBakeHandle[] OnBake() {
    if(bake) {
      return new BBMeshBakeHandle[] { new BBMeshBakeHandle(_mesh, true), new BBMeshBakeHandle(_collisionMesh, false)};
    } else return null;
  }

  /// <summary>
  /// Expects at least two results, render first. Disabling the component makes UpdateMesh return
  /// early, so later rebuilds leave the baked meshes in place.
  /// </summary>
  public void OnBaked(BBMeshBakeHandle[] bakedMeshes) {
    if(bake) {
      enabled = false;
      _mesh = bakedMeshes[0].mesh;
      _collisionMesh = bakedMeshes[1].mesh;

      if(meshFilter != null) meshFilter.sharedMesh = _mesh;
      if(meshCollider != null) meshCollider.sharedMesh = _collisionMesh;
    }
  }

  /// <summary>
  /// Re-enables the block and rebuilds through UpdateMesh; enabling must come first, because
  /// UpdateMesh returns while the component is disabled.
  /// </summary>
  public void OnRelease() {
    if(bake) {
      enabled = true;
      UpdateMesh();
    }
  }

  /// <summary>
  /// Meshes are built before colors are applied, since UpdateMaterial needs the MeshRenderer that
  /// UpdateMesh may add.
  /// </summary>
  void Start() {
    UpdateMesh();
    UpdateMaterial();
  }

  /// <summary>
  /// On first enable this runs before Start, so it can return early when no renderer exists yet;
  /// Start calls it again.
  /// </summary>
  void OnEnable() {
    UpdateMaterial();
  }

  /// <summary>
  /// Reused across calls; GetPropertyBlock refills it from the renderer before the four colors are
  /// set.
  /// </summary>
  MaterialPropertyBlock block;

  void UpdateMaterial() {
    if(meshRenderer == null && meshFilter != null) {
      meshRenderer = meshFilter.GetComponent<MeshRenderer>();
    }

    if(meshRenderer == null) {
      return;
    }

    // When custom colours are off, or there is no block data, an empty property block is set so
    // earlier overrides are cleared.
    if(!overrideMaterialColors || data == null || !data.allowCustomColors) {
      if(meshRenderer != null) {
        block = new MaterialPropertyBlock();
        meshRenderer.SetPropertyBlock(block);
      }
      return;
    }

    if(block == null) {
      block = new MaterialPropertyBlock();
    }

    // Reading the renderer's current block first keeps any other properties already set on it.
    meshRenderer.GetPropertyBlock(block);
    // Materials must declare these shader property names for the colors to take effect.
    block.AddColor("_Color", color);
    block.AddColor("_AltColor", alternateColor);
    block.AddColor("_AltColor2", alternateColor2);
    block.AddColor("_FlatColor", faceColor);
    meshRenderer.SetPropertyBlock(block);
  }

  /// <summary>
  /// Runs each non-null modifier, in list order, on the assigned collider mesh and then on the
  /// render mesh, and invokes the matching callback. It then reassigns each mesh so the component
  /// sees the edits. UpdateMesh calls it last, after both meshes are built.
  /// </summary>
  public void ProcessMesh() {
    if(collidable && meshCollider != null) {
      Mesh collisionMesh = meshCollider.sharedMesh;

      foreach(var modifier in modifiers) {
        if(modifier != null) {
          modifier.ApplyCollider(transform, collisionMesh);
        }
      }

      if(onProcessedCollider != null) {
        onProcessedCollider(transform, collisionMesh);
      }

      meshCollider.sharedMesh = collisionMesh;
    }

    if(renderable && meshFilter != null) {
      Mesh renderMesh = meshFilter.sharedMesh;

      foreach(var modifier in modifiers) {
        if(modifier != null) {
          modifier.ApplyRenderer(transform, renderMesh);
        }
      }

      if(onProcessedRenderMesh != null) {
        onProcessedRenderMesh(transform, renderMesh);
      }

      meshFilter.sharedMesh = renderMesh;
    }
  }

	public void UpdateMesh() {
    // Returns early while the component is disabled, as it is after OnBaked.
    if(!enabled) {
      return;
    }

    if(gameObjectId != gameObject.GetInstanceID()) {
      gameObjectId = gameObject.GetInstanceID();
      _mesh = null;
      _collisionMesh = null;
    }

    if(_mesh == null) {
      _mesh = new Mesh();
    }

    // A render mesh is built only when some renderer flag is set; a missing MeshFilter and
    // MeshRenderer are added first so the builder has a target.
    if(renderable) {
      if(meshFilter == null) {
        meshFilter = GetComponent<MeshFilter>();
				if (meshFilter == null) {
					meshFilter = gameObject.AddComponent<MeshFilter>();
				}
      }

      if(meshFilter != null && meshRenderer == null) {
        meshRenderer = meshFilter.GetComponent<MeshRenderer>();
        if(meshRenderer == null) {
          meshRenderer = meshFilter.gameObject.AddComponent<MeshRenderer>();
        }
      }

      _mesh.name = name;

      // Builds into _mesh in place; the links run only once the mesh is final.
      UpdateMesh(_mesh, rendererFlags);

      var links = levelBlockLinks;
      for(int i = 0; i< links.Count; i++) {
        links[i].UpdateRenderMesh(this);
      }

      meshRenderer.enabled = true;
		} else {
			// With rendering off, any existing renderer is just disabled and its mesh is left as
			// it was.
			meshRenderer = GetComponent<MeshRenderer>();

      if(meshRenderer != null) {
        meshRenderer.enabled = false;
      }
		}

		if (collidable) {
			if (meshCollider == null) {
        meshCollider = GetComponent<MeshCollider> ();

        if(meshCollider == null) {
				  meshCollider = gameObject.AddComponent<MeshCollider> ();
        }
			}

      if(_collisionMesh == null) {
        _collisionMesh = new Mesh();
      }

      // The collider stays disabled while its mesh is rebuilt and the links update it, then it is
      // turned back on.
      meshCollider.enabled = false;
			_collisionMesh.name = "collision_" + name;
			UpdateMesh (_collisionMesh, colliderFlags, true);

      var links = levelBlockLinks;
      for(int i = 0; i< links.Count; i++) {
        links[i].UpdateCollisionMesh(this);
      }
      meshCollider.enabled = true;
		} else if (GetComponent<Collider>() != null) {
      GetComponent<Collider>().enabled = false;
    }

    ProcessMesh();
	}

	/// <summary>
	/// Fills one mesh from the block data. Features are laid into a group grid (render meshes
	/// only), and each flagged piece is copied and UV-mapped at its grid position. The copies are
	/// combined and the vertices reshaped by the profiles and the shape curve. The result is then
	/// welded (collision) or normal-merged (render) and assigned. When data is missing or invalid,
	/// nothing happens and the mesh is left as it was.
	/// </summary>
	void UpdateMesh(Mesh mesh, int flags, bool collisionMesh = false) {
		if (data == null || data.Invalid()) {
			return;
		}

		disposableMeshes = new List<Mesh>();

    // The global seed is replaced by randomSeed for this build and set back to its old value
    // before returning.
    int oldRandomSeed = UnityEngine.Random.seed;
		float edgeSize = EdgeTileSize * 2;

		UnityEngine.Random.seed = randomSeed;

		// + 2 for missing corners
		int xCount = Mathf.CeilToInt((width - edgeSize) / LocalTileSize);
		int yCount = Mathf.CeilToInt((height - edgeSize) / LocalTileSize);

		if (maxXTiles > 0) {
			xCount = Mathf.Min(xCount, maxXTiles);
		}

		if (maxYTiles > 0) {
			yCount = Mathf.Min(yCount, maxYTiles);
		}

		float halfWidth = width / 2;
		float halfHeight = height / 2;
		float halfTileSize = tileSize / 2;
		float halfEdgeSize = EdgeTileSize / 2;

		List<CombineInstance> combineInstances = new List<CombineInstance>();

		// max x, max y
		int maxX = xCount + 2;
		int maxY = yCount + 2;

		// size tile to exactly fit
		Vector3 centerScale = new Vector3((width - EdgeTileSize * 2) / xCount / tileSize, (height - EdgeTileSize * 2) / yCount / tileSize, depth);

		int[,] groups = new int[xCount+2, yCount+2];
		bool[,] filled = new bool[xCount+2, yCount+2];

		for(int y = 0; y<maxY; y++) {
			for(int x = 0; x<maxX; x++) {
				groups[x, y] = 0;
				filled[x, y] = false;
			}
		}

		// features
		List<LevelBlockData.GroupDefinition> feats = data.Features;

		// Features go only into render meshes, and only when the data has feature groups and
		// allows them.
		if (!collisionMesh && feats.Count > 0 && data.allowFeatures) {
			if(randomFeatures) {
				int tries = 0;

				// Random placement draws any column but only inner rows. A taken cell is redrawn
				// up to 1000 times; a placement that finds no free cell is skipped.
				for(int i = 0; i<featureCount; i++) {
					tries = 1000;

					int px = UnityEngine.Random.Range(0, maxX);
					int py = UnityEngine.Random.Range(1, maxY - 1);

					while(tries > 0 && filled[px, py]) {
						tries--;

						px = UnityEngine.Random.Range(0, maxX);
						py = UnityEngine.Random.Range(1, maxY - 1);

						if (px > 0 && filled[px-1, py] && px < maxX-1 && filled[px+1, py]) {
							continue;
						}
					}

					if (tries <= 0) {
						continue;
					}

					// The chosen feature fills the starting cell, then spreads right and left
					// through the data's neighbour definitions. Each direction stops at an
					// occupied cell, the grid end or a missing neighbour, or right after it places
					// a definition whose feature flag is off.
					LevelBlockData.GroupDefinition def = data.Features[UnityEngine.Random.Range(0, feats.Count)];
					groups[px, py] = def.groupIndex;
					filled[px, py] = true;

					int tx = px+1;
					int tx2 = px-1;

					// Unroll to the right
					LevelBlockData.GroupDefinition currentDef = def;
					while(tx < maxX) {
						if (filled[tx, py]) {
							break;
						}

						currentDef = currentDef.RightDefinition(data);
						if (currentDef == null) {
							break;
						}

						groups[tx, py] = currentDef.groupIndex;
						filled[tx, py] = true;
						tx++;

						if (!currentDef.feature) {
              break;
            }
					}

					// Unroll to the left
					currentDef = def;
					while(tx2 >= 0) {
						if (filled[tx2, py]) {
							break;
						}

						currentDef = currentDef.LeftDefinition(data);
						if (currentDef == null) {
							break;
						}
						groups[tx2, py] = currentDef.groupIndex;
						filled[tx2, py] = true;
						tx2--;

 						if (!currentDef.feature) {
              break;
            }
					}
				}
			} else {
        // Each listed feature becomes a column range in one row. Rows outside the inner rows are
        // skipped, columns are clamped to the grid, and ranges under two cells are dropped.
        LevelBlockData.GroupDefinition featureDef = null;

  			foreach(var feature in features) {
  				Vector3 start, end;

  				if (normalizedFeatures) {
  					start = new Vector3(width * feature.minLimit * 0.5f, height * feature.position * 0.5f, 0);
  					end = new Vector3(width * feature.maxLimit * 0.5f, height * feature.position * 0.5f, 0);
  				} else {
  					start = new Vector3(feature.minLimit, feature.position, 0);
  					end = new Vector3(feature.maxLimit, feature.position, 0);
  				}

          featureDef = data.Groups.Find(g => g.groupIndex == feature.group);

  				// convert to tile coords
  				float testX = start.x + width / 2f - EdgeTileSize;
  				// Column index is the offset from the left inner edge divided by the fitted cell
  				// width, rounded up: width 10, border 1, cell 1 and start.x -2 give testX 2 and
  				// column 2, with inner columns counted from 1.
  				int sx = Mathf.CeilToInt(testX / (centerScale.x * tileSize));

  				testX = end.x + width / 2f - EdgeTileSize;
  				int ex = Mathf.CeilToInt(testX / (centerScale.x * tileSize));

  				float testY = start.y + height / 2f - EdgeTileSize;
  				int sy = Mathf.CeilToInt(testY / (centerScale.y * tileSize));

  				if(sy <= 0 || sy >= yCount + 1) {
            continue;
          }

          sx = Mathf.Max(sx, 0);
          // ex becomes exclusive: a range ending in column 5 gives ex 6.
          ex = Mathf.Min(ex, xCount + 1) + 1;

          if(Mathf.Abs(sx-ex) < 2) {
            continue;
          }

  				// The first cell gets the group's left terminator, the last cell its right
  				// terminator, and the cells between get the group index.
  				for(int fx = sx; fx < ex; fx++) {
  					if (fx == sx) {
              groups[fx, sy] = featureDef.leftTerminator;
            } else if (fx == ex - 1) {
              groups[fx, sy] = featureDef.rightTerminator;
            } else {
              groups[fx, sy] = featureDef.groupIndex;
            }
  				}
  			}
      }
		} else {
		}

    // From here maxX and maxY are the last column and row indices, xCount + 1 and yCount + 1.
    maxX--;
    maxY--;

		// Each of the nine pieces is added only when its flag is set; when a piece is masked out,
		// the data call still runs but its result is discarded. Corners sit half a border in from
		// each block corner.
		if (TestFlags(flags, 1)) {
			combineInstances.Add(MappedMesh(data.TopLeftCorner(groups[0, 0], collisionMesh), -halfWidth + halfEdgeSize, halfHeight - halfEdgeSize, new Vector3(edgeTileSize, edgeTileSize, depth), collisionMesh));
		} else {
			data.TopLeftCorner(groups[0, 0], collisionMesh);
		}

		if (TestFlags(flags, 3)) {
			combineInstances.Add(MappedMesh(data.TopRightCorner(groups[maxX, 0], collisionMesh), halfWidth - halfEdgeSize, halfHeight - halfEdgeSize, new Vector3(edgeTileSize, edgeTileSize, depth), collisionMesh));
		} else {
			data.TopRightCorner(groups[maxX, 0], collisionMesh);
		}

		if (TestFlags(flags, 7)) {
			combineInstances.Add(MappedMesh(data.BottomLeftCorner(groups[maxX, maxY], collisionMesh), -halfWidth + halfEdgeSize, -halfHeight + halfEdgeSize, new Vector3(edgeTileSize, edgeTileSize, depth), collisionMesh));
		} else {
			data.BottomLeftCorner(groups[maxX, maxY], collisionMesh);
		}

		if (TestFlags(flags, 9)) {
			combineInstances.Add(MappedMesh(data.BottomRightCorner(groups[0, maxY], collisionMesh), halfWidth - halfEdgeSize, -halfHeight + halfEdgeSize, new Vector3(edgeTileSize, edgeTileSize, depth), collisionMesh));
		} else {
			data.BottomRightCorner(groups[0, maxY], collisionMesh);
		}

		// Center tiles are placed from the left and bottom inner edges, reading the grid one cell
		// in from the borders. With half width 5, border 1, tile size 1 and scale 1, tile x = 0 is
		// centered at -5 + 1 + 0.5 = -3.5.
		if (TestFlags(flags, 5)) {
			for(int y = 0; y<yCount; y++) {
				for(int x = 0; x<xCount; x++) {
					combineInstances.Add(MappedMesh(data.Center(groups[x+1, y+1], collisionMesh), -halfWidth + EdgeTileSize + (halfTileSize + x * tileSize) * centerScale.x, -halfHeight + EdgeTileSize + (halfTileSize + y * tileSize) * centerScale.y, centerScale, collisionMesh));
				}
			}
		}

		// Top and bottom edges use the same column positions and width as the center tiles, with
		// the border thickness in y.
		Vector3 xEdgeScale = new Vector3(centerScale.x, edgeTileSize, depth);
		for(int x = 0; x<xCount; x++) {
			if (TestFlags(flags, 2)) {
				combineInstances.Add(MappedMesh(data.TopEdge(groups[x+1, maxY], collisionMesh), -halfWidth + EdgeTileSize + (halfTileSize + x * tileSize) * centerScale.x, halfHeight - halfEdgeSize, xEdgeScale, collisionMesh));
			} else {
				data.TopEdge(groups[x+1, maxY], collisionMesh);
			}

			if (TestFlags(flags, 8)) {
				combineInstances.Add(MappedMesh(data.BottomEdge(groups[x+1, 0], collisionMesh), -halfWidth + EdgeTileSize + (halfTileSize + x * tileSize) * centerScale.x, -halfHeight + halfEdgeSize, xEdgeScale, collisionMesh));
			} else {
				data.BottomEdge(groups[x+1, 0], collisionMesh);
			}
		}

		// Left and right edges use the same row positions and height as the center tiles, with the
		// border thickness in x.
		Vector3 yEdgeScale = new Vector3(edgeTileSize, centerScale.y, depth);
		for(int y = 0; y<yCount; y++) {
			if (TestFlags(flags, 6)) {
				combineInstances.Add(MappedMesh(data.RightEdge(groups[maxX, y+1], collisionMesh), halfWidth - halfEdgeSize, -halfHeight + EdgeTileSize + (halfTileSize + y * tileSize) * centerScale.y, yEdgeScale, collisionMesh));
			} else {
				data.RightEdge(groups[maxX, y+1], collisionMesh);
			}

			if (TestFlags(flags, 4)) {
				combineInstances.Add(MappedMesh(data.LeftEdge(groups[0, y+1], collisionMesh), -halfWidth + halfEdgeSize, -halfHeight + EdgeTileSize + (halfTileSize + y * tileSize) * centerScale.y, yEdgeScale, collisionMesh));
			} else {
				data.LeftEdge(groups[0, y+1], collisionMesh);
			}
		}

		// A piece with no source mesh comes back with a null mesh; such pieces are removed before
		// combining and reported as a single warning.
		if(combineInstances.RemoveAll(i => i.mesh == null) > 0) {
			Debug.LogWarning(string.Format("Null meshes processed in {0}.", name));
		}

		// Merges all pieces into one submesh, applying each piece's placement matrix; the
		// per-piece copies are released afterwards.
		mesh.CombineMeshes(combineInstances.ToArray(), true, true);
		disposableMeshes.ForEach(d => {
			LevelBlock.DestroyMesh(d);
		});
		disposableMeshes = null;

		// Curve mapping!
    Vector3[] oldVertices = mesh.vertices;
		// Mesh.vertices returns a copy, so oldVertices keeps the combined positions; each profile
		// weighs vertices by these unbent positions, so profiles don't feed into one another.
		Vector3[] vertices = mesh.vertices;
    // Bounds start at the block rectangle and grow to include any vertex outside it; the z bounds
    // come from the vertices alone.
    float minX = -width * 0.5f;
    float maxPosX = width * 0.5f;
    float minY = -height * 0.5f;
    float maxPosY = height * 0.5f;
    float minZ = float.PositiveInfinity;
    float maxZ = float.NegativeInfinity;

    foreach(var v in vertices) {
      minX = Mathf.Min(minX, v.x);
      maxPosX = Mathf.Max(maxPosX, v.x);
      minY = Mathf.Min(minY, v.y);
      maxPosY = Mathf.Max(maxPosY, v.y);
      minZ = Mathf.Min(minZ, v.z);
      maxZ = Mathf.Max(maxZ, v.z);
    }

    if(data.allowProfiles) {
  		if (useRightProfile || useLeftProfile || useDepthProfile || useTopProfile || useBottomProfile) {
        // This holds the full depth extent. Halving it below gives the distance
        // from the centre to a face.
        float depthExtent = maxZ-minZ;

        float evalResult = 0;
        float depthEvalResult = 0;
        float hx = 0;
        float vy = 0;

        for(int i = 0; i<vertices.Length; i++) {
          // hx and vy place the vertex from 0 to 1 across the width and height; each side's
          // profile curve is sampled at the position along that side.
          hx = Mathf.InverseLerp(minX, maxPosX, oldVertices[i].x);
          vy = Mathf.InverseLerp(minY, maxPosY, oldVertices[i].y);

          if (useRightProfile && oldVertices[i].x > 0) {
            evalResult = rightProfileCurve.Evaluate(vy);

            // Right-half vertices move outward by curve times power, weighted by (x + skin) over
            // the half width and clamped to 1. With width 10 and skin 1, x = 4 gets full weight (5
            // / 5) and x = 1 gets 0.4.
            vertices[i].x += evalResult * rightProfilePower * Mathf.Clamp01((oldVertices[i].x + rightProfileSkin) / (width * 0.5f));
          }

          // The left, top and bottom profiles mirror this for their halves; left and bottom
          // subtract, so positive curve values also push outward.
          if (useLeftProfile && oldVertices[i].x < 0) {
            evalResult = leftProfileCurve.Evaluate(vy);

            vertices[i].x -= evalResult * leftProfilePower * Mathf.Clamp01((Mathf.Abs(oldVertices[i].x) + leftProfileSkin) / (width * 0.5f));
          }

          if (useTopProfile && oldVertices[i].y > 0) {
            evalResult = topProfileCurve.Evaluate(hx);

            vertices[i].y += evalResult * topProfilePower * Mathf.Clamp01((oldVertices[i].y + topProfileSkin) / (height * 0.5f));
          }

          if (useBottomProfile && oldVertices[i].y < 0) {
            evalResult = bottomProfileCurve.Evaluate(hx);

            vertices[i].y -= evalResult * bottomProfilePower * Mathf.Clamp01((Mathf.Abs(oldVertices[i].y) + bottomProfileSkin) / (height * 0.5f));
          }

          // The depth profile acts only on vertices with negative z. It pushes them further
          // negative by the sum of a curve sampled along the height and one sampled across the
          // width, each weighted against half the depth extent.
          if (useDepthProfile && oldVertices[i].z < 0) {
            evalResult = depthProfileCurve.Evaluate(vy);
            depthEvalResult = depthProfileAcrossCurve.Evaluate(hx);

            vertices[i].z -= evalResult * depthProfilePower * Mathf.Clamp01((Mathf.Abs(oldVertices[i].z) + depthProfileSkin) / (depthExtent * 0.5f)) +
              depthEvalResult * depthProfileAcrossPower * Mathf.Clamp01((Mathf.Abs(oldVertices[i].z) + depthProfileSkin) / (depthExtent * 0.5f));
          }
        }
			}
		}

    // The shape curve bends the block: Horizontal samples by y and shifts x, Vertical samples by x
    // and shifts y. Inputs come from the profiled positions, normalized against the earlier bounds
    // unless normalizedCurve is off; InverseLerp clamps values beyond the bounds to 0 or 1.
    if (curveType != CurveType.None) {
      float curveInput = 0;
      rays.Clear();

  		for(int i = 0; i<vertices.Length; i++) {

  			if (curveType == CurveType.Horizontal) {
  				if (normalizedCurve) {
  					curveInput = Mathf.InverseLerp(minY, maxPosY, vertices[i].y);
  				} else {
  					curveInput = vertices[i].y;
  				}
  			} else {
  				if (normalizedCurve) {
  					curveInput = Mathf.InverseLerp(minX, maxPosX, vertices[i].x);
  				} else {
  					curveInput = vertices[i].x;
  				}
  			}

  			float curveOffset = curve.Evaluate(curveInput);

  			// Estimates the slope from samples 0.01 on either side and takes the perpendicular in
  			// the XY plane. The vertex is then sheared by that perpendicular's y component times a
  			// quarter of its offset across the strip. A flat curve gives x2 - x1 = 0 and no shear.
  			if (constantCrossSection) {
  				float x1 = curve.Evaluate(curveInput-0.01f)*curvePower;
  				float x2 = curve.Evaluate(curveInput+0.01f)*curvePower;

					Vector3 a = new Vector3(x2-x1, 0.02f, 0);
					Vector3 norm = Vector3.Cross(a.normalized, Vector3.forward);

          if (curveType == CurveType.Horizontal) {
            vertices[i].y += norm.y * vertices[i].x * 0.25f;
          } else {
            vertices[i].x += norm.y * vertices[i].y * 0.25f;
          }
  			}

        if(curveType == CurveType.Horizontal) {
          vertices[i].x += curveOffset * curvePower;
        } else {
          vertices[i].y += curveOffset * curvePower;
        }
  		}
    }

    // Render vertex colors keep only red; green, blue and alpha are cleared. MappedMesh gives
    // every render piece colors, white when the source has none.
    if(!collisionMesh) {
  		Color[] colors = mesh.colors;

  		for(int i = 0; i<colors.Length; i++) {
  			colors[i].g = 0;
  			colors[i].b = 0;
  			colors[i].a = 0;
  		}

  		mesh.colors = colors;
    }

		mesh.vertices = vertices;
		mesh.RecalculateBounds();

		// Collision meshes are welded with a 0.02 tolerance; render meshes get coincident vertices
		// averaged by MergeNormals. In both cases the callback sees the mesh before it is
		// assigned.
		if (collisionMesh) {
			AutoWeld(mesh, 0.02f);

			if (meshCollider != null) {
        if(onProcessedCollider != null) {
          onProcessedCollider(transform, mesh);
        }

        meshCollider.sharedMesh = mesh;
      }
		} else {
			if (meshFilter != null) {
				MergeNormals(mesh);

        if(onProcessedRenderMesh != null) {
          onProcessedRenderMesh(transform, mesh);
        }

        meshFilter.sharedMesh = mesh;
			}
		}

    UnityEngine.Random.seed = oldRandomSeed;
	}

	/// <summary>
	/// For each vertex not yet grouped, finds every later vertex within squared distance 0.004
	/// (about 0.063 units). It averages their normals, positions and, when available, colors, and
	/// writes the averages back to the whole group, so seams between combined pieces shade alike.
	/// The pairwise scan is quadratic in vertex count.
	/// </summary>
	static void MergeNormals(Mesh mesh) {
		Vector3[] vertices = mesh.vertices;
		Vector3[] normals = mesh.normals;
		Color[] colors = mesh.colors;

		bool[] handledVertices = new bool[vertices.Length];
		int[] neighborIndexes = new int[vertices.Length];

		Color color = Color.black;
		Vector3 sumNormal, sumPosition;
		int vIndex;
		// Colors are averaged only when there is exactly one per vertex; otherwise they are left
		// untouched and both counts are logged.
		bool colorsExist = (colors.Length == vertices.Length);

		if (!colorsExist) {
			Debug.Log(string.Format("WTF!: {0} {1}", colors.Length, vertices.Length));
		}

		for (int v = 0; v < vertices.Length; v++) {
			if (handledVertices[v]) {
				continue;
			}

			sumNormal = normals[v];
			sumPosition = vertices[v];

			if (colorsExist) {
				color = colors[v];
			}

			handledVertices[v] = true;
			vIndex = 1;
			neighborIndexes[0] = v;
			for (int v2 = v + 1; v2 < vertices.Length; v2++) {
				if (v == v2) {
					continue;
				}

				if (DistanceSqr(vertices[v], vertices[v2]) < 0.004f) {
					sumNormal += normals[v2];
					sumPosition += vertices[v2];

					if (colorsExist) {
						color += colors[v2];
					}

					handledVertices[v2] = true;
					neighborIndexes[vIndex] = v2;
					vIndex++;
				}
			}

			if (colorsExist) {
				color /= vIndex;
			}

			sumNormal /= vIndex;
			sumPosition /= vIndex;

			for (int i = 0; i < vIndex; i++) {
				if (colorsExist) {
					colors[neighborIndexes[i]] = color;
				}

				normals[neighborIndexes[i]] = sumNormal;
				vertices[neighborIndexes[i]] = sumPosition;
			}
		}

		mesh.vertices = vertices;
		mesh.normals = normals;

		if (colorsExist) {
			mesh.colors = colors;
		}
	}

	/// <summary>
	/// Squared distance, which avoids a square root in the threshold tests.
	/// </summary>
	public static float DistanceSqr(Vector3 a, Vector3 b) {
		Vector3 d = new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		return d.x * d.x + d.y * d.y + d.z * d.z;
	}

	/// <summary>
	/// Rebuilds the mesh with one vertex per cluster. Each triangle corner reuses the first welded
	/// position within the threshold, or else adds a new one, so vertices used by no triangle are
	/// dropped. Clearing the mesh discards normals and UVs, and only normals are recalculated. Cost
	/// grows with corners times welded vertices.
	/// </summary>
	static void AutoWeld(Mesh mesh, float threshold) {

		Vector3[] verts = mesh.vertices;
		int[] tris = mesh.triangles;

		float sqrThreshhold = threshold * threshold;
		List<Vector3> collisionMap = new List<Vector3>(verts.Length);

		for (int i = 0; i < tris.Length; i++) {

			int resultIndex = -1;

			for (int j = 0; j < collisionMap.Count; j++) {
				if (DistanceSqr(collisionMap[j], verts[tris[i]]) < sqrThreshhold) {
					resultIndex = j;
					break;
				}
			}

			if (resultIndex < 0) {
				resultIndex = collisionMap.Count;
				collisionMap.Add(verts[tris[i]]);
			}

			tris[i] = resultIndex;

		}

		mesh.Clear();
		mesh.vertices = collisionMap.ToArray();
		mesh.triangles = tris;
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
	}

	/// <summary>
	/// Copies a data piece into a new dynamic mesh so UV edits leave the shared source untouched,
	/// and registers the copy for disposal. It remaps the copy's UVs into block-wide texture space
	/// and returns it with a matrix that places it at (x, y) with the given scale. A null source
	/// yields an empty instance, which the builder filters out. Collider copies carry only
	/// positions, normals and triangles, so the UV steps do nothing for them.
	/// </summary>
	CombineInstance MappedMesh(Mesh sharedMesh, float x, float y, Vector3 scale, bool isCollider) {
		if (sharedMesh == null) {
			return new CombineInstance();
		}

		Mesh mesh = new Mesh();

		mesh.MarkDynamic();

		mesh.vertices = sharedMesh.vertices;
		mesh.normals = sharedMesh.normals;
		if (!isCollider) {
			mesh.uv = sharedMesh.uv;
			mesh.uv2 = sharedMesh.uv2;
			mesh.tangents = sharedMesh.tangents;
			if (sharedMesh.colors.Length == 0) {
				Color[] c = new Color[sharedMesh.vertexCount];
				for(int i = 0; i<c.Length; i++) c[i] = Color.white;
				mesh.colors = c;
			} else {
				mesh.colors = sharedMesh.colors;
			}
		}
		mesh.triangles = sharedMesh.triangles;

		if (disposableMeshes == null) {
			disposableMeshes = new List<Mesh>();
		}

		Vector2[] uvs = mesh.uv;
		// UVs beyond 0..1 are stretched by depth, measured from the nearer bound: with depth 3, u
		// = -0.5 becomes -1.5 and u = 1.5 becomes 2.5.
		for(int i = 0; i<uvs.Length; i++) {
			if (uvs[i].x < 0) {
				uvs[i].x *= depth;
			}

			if (uvs[i].x > 1) {
				uvs[i].x = 1+(uvs[i].x-1)*depth;
			}

			if (uvs[i].y < 0) {
				uvs[i].y *= depth;
			}

			if (uvs[i].y > 1) {
				uvs[i].y = 1+(uvs[i].y-1)*depth;
			}
		}

		// Centers the piece's UVs, shrinks them to one tile of tileMapSize, scales by the piece
		// size and offsets them by the piece position in tile units, so neighbouring pieces line
		// up. With tile size 1, tileMapSize 8, scale 1 and x = -3.5, u 0 maps to -0.5 and u 1 maps
		// to -0.375.
		for(int i = 0; i<uvs.Length; i++) {
			uvs[i].x -= 0.5f;
			uvs[i].y -= 0.5f;

			uvs[i].x /= tileMapSize;
			uvs[i].y /= tileMapSize;
			uvs[i].x *= scale.x;
			uvs[i].y *= scale.y;

			uvs[i].x += x / tileSize / tileMapSize;
			uvs[i].y += y / tileSize / tileMapSize;

			// Rotation by tileMapAngle degrees about the UV origin happens after tiling; the
			// offset, in tile units, is added last.
			uvs[i] = Quaternion.Euler(0, 0, tileMapAngle) * uvs[i];

			uvs[i] += tileMapOffset / tileMapSize;
		}

		mesh.uv = uvs;

		disposableMeshes.Add(mesh);

		return new CombineInstance() { mesh = mesh, transform = Matrix4x4.TRS(new Vector3(x, y, 0), Quaternion.identity, scale) };
	}
}
