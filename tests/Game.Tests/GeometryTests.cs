/*
 * Tests geometry-building components by setting up scenes and checking the meshes, UVs, colours
 * and child objects they produce. The components covered are decals, tile maps, level blocks,
 * detail clouds, strips, tubes and UI spline paths. Each test creates objects inside Engine.Build,
 * advances with Engine.RunFrames or a direct call, then compares results against numbers worked
 * out from the setup. Static helpers at the end build the receiver quads, tilted quads, triangles
 * and tile map the tests share, and measure area from mesh triangles. The constructor clears a
 * static before each test, so no decal library index carries over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scenes;
using static Game.Tests.TestScene;

namespace Game.Tests
{
	public class GeometryTests : TestWorld
	{
		/// <summary>
		/// Tolerance for the range checks and the default for AssertNear; float comparisons
		/// elsewhere use a decimal-places precision argument instead.
		/// </summary>
		const float Eps = 1e-3f;

		public GeometryTests()
		{
			// xUnit constructs the class anew for every test, so this reset runs before each one
			// and BBDecalLibraryIndex.Instance never returns an index registered by an earlier
			// test.
			SetStatic(typeof(BBDecalLibraryIndex), "instance", null);
		}

		// --- S7 decals ---

		[Fact]
		public void S7_OrthogonalDecalFromLibraryClipsReceiverIntoBoxWithAtlasUVs()
		{
			var atlas = new Texture2D(64, 64);
			var library = ScriptableObject.CreateInstance<BBDecalLibrary>();
			var splat = ScriptableObject.CreateInstance<BBDecalData>();
			splat.name = "Splat";
			// The region is x 0.5, y 0.25, width 0.25, height 0.5 in atlas UV space; the UV
			// assertions below map the decal's unit box onto exactly this rectangle.
			splat.region = new Rect(0.5f, 0.25f, 0.25f, 0.5f);
			splat.atlas = atlas;
			splat.library = library;
			library.regions = new List<BBDecalData> { splat };
			var index = ScriptableObject.CreateInstance<BBDecalLibraryIndex>();
			index.Add(library);
			// Registered under the resource name the index is looked up by, before Engine.Build,
			// so the decal can resolve its library while it is being built.
			Resources.Register("bbDecalIndex", index);

			BBDecalOrthogonal decal = null;
			DecalDetailObjects details = null;
			Engine.Build(() =>
			{
				// Two receivers: the wall faces the decal at z 0.5 and the flipped one sits behind
				// it at 0.8. The z assertion below expects every vertex on the wall, so nothing
				// from the rear quad may reach the mesh.
				Receiver("Wall", Quad(new Vector3(0f, 0f, 0.5f), 4f, false));
				Receiver("Behind", Quad(new Vector3(0f, 0f, 0.8f), 4f, true));
				var go = new GameObject("Decal", typeof(MeshFilter), typeof(MeshRenderer));
				decal = go.AddComponent<BBDecalOrthogonal>();
				decal.findTargetMeshesMethod = BBDecalFindTargetMeshes.FindOnStartAdditive;
				// -1 sets every layer bit, so layer filtering cannot exclude either receiver.
				decal.affectLayers = -1;
				decal.Uv1Transform = new BBDecalUVTransform();
				decal.DecalData = BBDecalLibraryIndex.Instance.GetByIndex(0)["Splat"];
				details = go.AddComponent<DecalDetailObjects>();
				// Five instances of a one-triangle prototype; the vertex count check below expects
				// 5 × 3 = 15.
				details.settings = new DecalDetailObjects.ObjectSettings
				{
					instanceCount = 5,
					prototypeMesh = new[] { Triangle(0.05f) },
					material = new Material("detail"),
					distanceSizeFalloff = new AnimationCurve(),
				};
			});
			// One frame lets FindOnStartAdditive collect receivers and build the decal mesh.
			Engine.RunFrames(1);

			Mesh mesh = decal.DecalMesh;
			Assert.Same(mesh, decal.GetComponent<MeshFilter>().sharedMesh);
			Vector3[] v = mesh.vertices;
			Vector2[] uv = mesh.uv;
			// Index count equal to vertex count means no vertex is shared between triangles; at
			// least 6 indices means at least two triangles.
			Assert.True(mesh.triangles.Length >= 6);
			Assert.Equal(mesh.triangles.Length, v.Length);
			// The 4×4 wall clipped to the decal's unit box leaves a 1×1 square.
			Assert.Equal(1f, Area(mesh), 3);
			for (int i = 0; i < v.Length; i++)
			{
				Assert.InRange(v[i].x, -0.5f - Eps, 0.5f + Eps);
				Assert.InRange(v[i].y, -0.5f - Eps, 0.5f + Eps);
				// The wall's 0.5 pulled 0.001 towards the decal, matching how OffsetDistance 0.01
				// later gives 0.49.
				Assert.Equal(0.499f, v[i].z, 3);
				// Example: a vertex at x −0.5 gets u 0.5 and one at x 0.5 gets 0.75, the left and
				// right edges of the region.
				Assert.Equal(0.5f + (v[i].x + 0.5f) * 0.25f, uv[i].x, 4);
				Assert.Equal(0.25f + (v[i].y + 0.5f) * 0.5f, uv[i].y, 4);
			}
			// One receiver gives one lightmap group, so no extra fragment child is created.
			Assert.Empty(decal.GetComponentsInChildren<BBDecalFragment>());

			Mesh detailMesh = details.mesh;
			Assert.Equal(5 * 3, detailMesh.vertexCount);
			// Detail instances stay near the wall plane at 0.5; the band allows for the triangle's
			// size.
			Assert.All(detailMesh.vertices, p => Assert.InRange(p.z, 0.4f, 0.6f));

			decal.ColourOperation = BBDecalColourOperation.MeshOverwrite;
			decal.Colour = Color.red;
			// Checked without running a frame, so the colour change must reach DecalMesh straight
			// away.
			Assert.All(decal.DecalMesh.colors, c => Assert.Equal(Color.red, c));

			decal.DecalUpdateType = BBDecalUpdateInterval.OnUpdate;
			decal.transform.position = new Vector3(1.75f, 0f, 0f);
			Engine.RunFrames(1);
			// Moved to x 1.75, the box covers x 1.25 to 2.25, but the wall ends at 2, leaving 0.75
			// × 1 of area.
			Assert.Equal(0.75f, Area(decal.DecalMesh), 3);

			// In OnUpdate mode a changed setting rebuilds the decal without a move.
			decal.OffsetDistance = 0.01f;
			Assert.All(decal.DecalMesh.vertices, p => Assert.Equal(0.49f, p.z, 3));
		}

		/// <summary>
		/// Clips single triangles against a plane, then builds a free-form decal and checks that
		/// its UVs are the inverse of the bilinear map over its four corners.
		/// </summary>
		[Fact]
		public void S7_ClippingKeepsTheInsideOfEachPlaneAndFreeFormUVsInvertTheBilerp()
		{
			// The assertions below keep points with x ≤ 0, so the kept side is opposite the
			// plane's +x normal.
			var inside = new Plane(Vector3.right, Vector3.zero);
			var oneIn = new BBDecalTriangle(new Vector3(-1f, 0f, 0f), new Vector3(1f, 1f, 0f), new Vector3(1f, -1f, 0f), null);
			var twoIn = new BBDecalTriangle(new Vector3(1f, 0f, 0f), new Vector3(-1f, -1f, 0f), new Vector3(-1f, 1f, 0f), null);
			BBDecalTriangle[] one = BBDecalFunctions.ClipDecalTriangles(inside, new[] { oneIn });
			BBDecalTriangle[] two = BBDecalFunctions.ClipDecalTriangles(inside, new[] { twoIn });
			Assert.Single(one);
			Assert.Equal(2, two.Length);
			// oneIn keeps the tip (−1,0) and cuts at x 0 between y −0.5 and 0.5: base 1 × height 1
			// / 2 = 0.5. twoIn has area 2, and losing that same tip leaves 1.5, split into two
			// triangles.
			Assert.Equal(0.5f, one.Sum(TriangleArea), 4);
			Assert.Equal(1.5f, two.Sum(TriangleArea), 4);
			Assert.All(one.Concat(two).SelectMany(t => t.verts), p => Assert.True(p.position.x <= Eps));
			// This plane passes through x −2, and oneIn never reaches below x −1, so nothing
			// survives.
			Assert.Empty(BBDecalFunctions.ClipDecalTriangles(new Plane(Vector3.right, Vector3.left * 2f), new[] { oneIn }));

			// Trapezoid with a bottom edge 2 wide at y −1 and a top edge 1 wide at y 1: area (2 +
			// 1) / 2 × 2 = 3.
			var corners = new[] { new Vector3(-1f, -1f, 0f), new Vector3(1f, -1f, 0f), new Vector3(0.5f, 1f, 0f), new Vector3(-0.5f, 1f, 0f) };
			BBDecalFreeForm decal = null;
			Engine.Build(() =>
			{
				Receiver("Wall", Quad(new Vector3(0f, 0f, 0.5f), 4f, false));
				// The steep quad is 60 degrees off the wall's facing, above MaxAngle 45; the z
				// check below expects none of its faces in the mesh.
				Receiver("Steep", Steep(new Vector3(0f, 0f, 0.6f)));
				var go = new GameObject("FreeForm", typeof(MeshFilter), typeof(MeshRenderer));
				decal = go.AddComponent<BBDecalFreeForm>();
				decal.findTargetMeshesMethod = BBDecalFindTargetMeshes.FindOnStartAdditive;
				decal.affectLayers = -1;
				decal.UseLightmap = false;
				decal.MaxAngle = 45f;
				decal.Uv1Transform = new BBDecalUVTransform();
				decal.Points = corners;
			});
			Engine.RunFrames(1);

			Mesh mesh = decal.DecalMesh;
			Assert.Equal(3f, Area(mesh), 3);
			Vector3[] v = mesh.vertices;
			Vector2[] uv = mesh.uv;
			for (int i = 0; i < v.Length; i++)
			{
				Assert.Equal(0.499f, v[i].z, 3);
				float s = uv[i].x, t = uv[i].y;
				// Bilinear map with corners 0, 1, 2, 3 at (s,t) = (0,0), (1,0), (1,1), (0,1).
				// Example: the bottom-edge midpoint (0,−1) must carry s 0.5, t 0.
				Vector3 p = (1 - s) * (1 - t) * corners[0] + s * (1 - t) * corners[1] + (1 - s) * t * corners[3] + s * t * corners[2];
				Assert.Equal(p.x, v[i].x, 3);
				Assert.Equal(p.y, v[i].y, 3);
			}
		}

		[Fact]
		public void S7_CylinderDecalKeepsOneLightmapGroupPerReceiverAndBatches()
		{
			BBDecalCylinder decal = null;
			Engine.Build(() =>
			{
				// Left covers x −3 to 0 at z 0.3 and Right covers 0 to 3 at z 0.4, each with its
				// own lightmap index, so the radius-0.5 cylinder spans both.
				Receiver("Left", Quad(new Vector3(-1.5f, 0f, 0.3f), 3f, false)).GetComponent<Renderer>().lightmapIndex = 1;
				Receiver("Right", Quad(new Vector3(1.5f, 0f, 0.4f), 3f, false)).GetComponent<Renderer>().lightmapIndex = 2;
				var go = new GameObject("Cylinder", typeof(MeshFilter), typeof(MeshRenderer));
				decal = go.AddComponent<BBDecalCylinder>();
				decal.findTargetMeshesMethod = BBDecalFindTargetMeshes.FindOnStartAdditive;
				decal.affectLayers = -1;
				decal.radius = 0.5f;
				var batch = new GameObject("Batch");
				batch.AddComponent<BBDecalBatch>();
				// Parenting under a BBDecalBatch object is what the final enabled check depends
				// on.
				go.transform.parent = batch.transform;
			});
			Engine.RunFrames(1);

			Mesh own = decal.DecalMesh;
			// The second lightmap group is expected as exactly one fragment child with its own
			// mesh.
			BBDecalFragment fragment = Assert.Single(decal.GetComponentsInChildren<BBDecalFragment>());
			Mesh other = fragment.GetComponent<MeshFilter>().sharedMesh;
			// Each side holds half of the cylinder's 1-wide footprint: 0.5 × 1 = 0.5, with the
			// decal's own mesh on the left receiver and the fragment on the right.
			Assert.Equal(0.5f, Area(own), 3);
			Assert.Equal(0.5f, Area(other), 3);
			Assert.All(own.vertices, p => { Assert.InRange(p.x, -0.5f - Eps, Eps); Assert.Equal(0.299f, p.z, 3); });
			Assert.All(other.vertices, p => { Assert.InRange(p.x, -Eps, 0.5f + Eps); Assert.Equal(0.399f, p.z, 3); });
			Assert.All(own.uv.Concat(other.uv), uv => Assert.InRange(uv.x, 0f, 1f));
			Assert.All(own.uv, uv => Assert.Equal(0.7f, uv.y, 3));
			Assert.Equal(1, decal.GetComponent<Renderer>().lightmapIndex);
			Assert.Equal(2, fragment.GetComponent<Renderer>().lightmapIndex);
			// After building under a batch, the decal component is expected to be disabled.
			Assert.False(decal.enabled);
		}

		// --- S8 tile map ---

		[Fact]
		public void S8_TileMapPlacesFullTilesPerCellAndHalfTilesByCornerHash()
		{
			// One full cell of type 0 at (5,5) with speed 7, and two adjacent half cells of type 1
			// at (0,0) and (1,0).
			BBTileMap map = TileMap(new BBTileCell(5, 5, 0) { tileType = 0, parameters = Params(7f) },
				new BBTileCell(0, 0, 0) { tileType = 1 }, new BBTileCell(1, 0, 0) { tileType = 1 });
			Engine.RunFrames(1);

			// Full tiles sit at the cell centre, (5,5) + 0.5. Half tiles sit on the six corner
			// points of the 2×1 strip; the shared corner (1,0) expects H3 while the end corners
			// (0,0) and (2,0), each touching one cell, expect H2 and H1.
			AssertTiles(new[] { "Full@5.5,5.5", "H1@2,0", "H12@1,1", "H2@0,0", "H3@1,0", "H4@2,1", "H8@0,1" }, map);
			var instance = map.transform.Cast<Transform>().First(t => t.name.StartsWith("Full")).GetComponent<BBTileInstance>();
			Assert.Equal(7f, instance.GetParameter("speed").AsFloat());

			instance.SetParameter("speed", 9f);
			map.ApplyCells();
			// ApplyCells copies the instance's changed parameter back into the stored cell.
			Assert.Equal(9f, map.bbTileMap[0].parameters.Find(p => p.Key == "speed").AsFloat());
		}

		[Fact]
		public void S8_AddAndRemoveCellRebuildOnlyTheTilesTouchingTheCell()
		{
			BBTileMap map = TileMap(new BBTileCell(5, 5, 0) { tileType = 0, parameters = Params(1f) },
				new BBTileCell(0, 0, 0) { tileType = 1 }, new BBTileCell(1, 0, 0) { tileType = 1 });
			Engine.RunFrames(1);
			var before = map.transform.Cast<Transform>().ToList();

			// Adds a half cell at (2,0) next to the strip and a full cell at (6,5).
			map.AddCell(2, 0, 0, 0, 1, 0);
			map.AddCell(6, 5, 0, 0, 0, 0);
			Engine.RunFrames(1);
			AssertTiles(new[] { "Full@5.5,5.5", "Full@6.5,5.5", "H1@3,0", "H12@1,1", "H12@2,1", "H2@0,0", "H3@1,0", "H3@2,0", "H4@3,1", "H8@0,1" }, map);
			var kept = map.transform.Cast<Transform>().Where(before.Contains).Select(t => t.name).OrderBy(n => n);
			// Only tiles whose corners do not touch the new cells survive as the same objects; the
			// old H1 and H4 at x 2 are rebuilt, since their corners gained a neighbour.
			Assert.Equal(new[] { "Full(Clone)", "H12(Clone)", "H2(Clone)", "H3(Clone)", "H8(Clone)" }, kept);

			map.RemoveCell(6, 5, 0);
			map.RemoveCell(0, 0, 0);
			Engine.RunFrames(1);
			// With (0,0) gone, the left corners now touch only cell (1,0) and become H2@1,0 and
			// H8@1,1.
			AssertTiles(new[] { "Full@5.5,5.5", "H1@3,0", "H12@2,1", "H2@1,0", "H3@2,0", "H4@3,1", "H8@1,1" }, map);

			// Out of edit mode a cell is still stored, with no rebuild.
			map.EndEditorMode();
			map.AddCell(8, 8, 0, 0, 0, 0);
			// Only storage is checked; no tile list is compared after EndEditorMode.
			Assert.Contains(map.bbTileMap, c => c.x == 8 && c.y == 8);
		}

		// --- S10 level blocks ---

		[Fact]
		public void S10_LevelBlockTilesProfilesAndColoursItsRenderAndCollisionMeshes()
		{
			var data = ScriptableObject.CreateInstance<LevelBlockData>();
			var group = new LevelBlockData.GroupDefinition { name = "Base" };
			for (int i = 0; i < 9; i++)
			{
				// All nine slots of the group get the same 1×1 quad.
				group.meshes[i] = Quad(Vector3.zero, 1f, false);
			}
			data.groups.Add(group);

			LevelBlock block = null;
			Water water = null;
			Engine.Build(() =>
			{
				var go = new GameObject("Block");
				block = go.AddComponent<LevelBlock>();
				block.data = data;
				block.width = 4f;
				block.height = 3f;
				block.useTopProfile = true;
				// The profile's keys run to x 2; only x is scaled to the block, the height stays 1.
				block.topProfileCurve = new CatmullRomCurve { Keys = new[] { new Vector2(0f, 1f), new Vector2(2f, 1f) } };
				var gradient = go.AddComponent<ColorGradient>();
				gradient.gradients = new List<ColorGradient.Gradient>
				{
					new ColorGradient.Gradient { channel = AreaChannel.Face, regionOperation = RegionOperation.Replace, regionPower = 1f, point1 = new Vector3(-2f, 0f, 0f), point2 = new Vector3(2f, 0f, 0f) },
				};
				var area = go.AddComponent<ColorArea>();
				area.regions = new List<ColorArea.Region>
				{
					new ColorArea.Region { channel = AreaChannel.AlternateColor, regionOperation = RegionOperation.Add, regionPower = 1f, bias = -1f, falloff = 1f,
						points = new List<Vector3> { new Vector3(-3f, -3f), new Vector3(0f, -3f), new Vector3(0f, 3f), new Vector3(-3f, 3f) } },
				};
				block.modifiers = new List<LevelBlockModifier> { gradient, area };
				var child = new GameObject("Water");
				child.transform.parent = go.transform;
				water = child.AddComponent<Water>();
			});
			Engine.RunFrames(1);

			Mesh render = block.GetComponent<MeshFilter>().sharedMesh;
			Assert.Same(block.mesh, render);
			// A 4×3 block of 1×1 pieces gives 12 quads: 48 vertices and 72 indices.
			Assert.Equal(12 * 4, render.vertexCount);
			Assert.Equal(12 * 6, render.triangles.Length);
			AssertNear(new Vector3(0f, 0.5f, 0f), render.bounds.center);
			// A 3-high block centred on the origin spans y −1.5 to 1.5; the profile's height of 1
			// lifts the top to 2.5, giving size 4 and centre 0.5.
			AssertNear(new Vector3(4f, 4f, 0f), render.bounds.size);
			Vector3[] v = render.vertices;
			Color[] c = render.colors;
			for (int i = 0; i < v.Length; i++)
			{
				Assert.Equal(1f, c[i].r);
				// The gradient runs linearly from x −2 to 2. Example: x −2 gives g 0, x 0 gives
				// 0.5, x 2 gives 1.
				Assert.Equal((v[i].x + 2f) / 4f, c[i].g, 4);
				// Example: x −1 gives b 0, x 0.5 gives 0.5, x 2 clamps to 1.
				Assert.Equal(Mathf.Clamp01(v[i].x), c[i].b, 4);
				Assert.Equal(0f, c[i].a);
			}

			Mesh collision = block.GetComponent<MeshCollider>().sharedMesh;
			Assert.Same(block.collisionMesh, collision);
			// The collision mesh has fewer vertices than the render mesh but the same index count.
			Assert.Equal(5 * 4, collision.vertexCount);
			Assert.Equal(12 * 6, collision.triangles.Length);
			// A ray fired along +Z through the block's face must strike its MeshCollider.
			Assert.True(Physics.Raycast(new Ray(new Vector3(0.5f, 0.5f, -5f), Vector3.forward), out RaycastHit hit, 10f));
			Assert.Same(block.GetComponent<MeshCollider>(), hit.collider);
			Assert.Equal(2f, water.width);
		}

		// --- S11 detail ---

		[Fact]
		public void S11_DetailCloudUnderADecalSamplesItsMaskedUVsAndDetailObjectsMergeInstances()
		{
			var mask = new Texture2D(4, 4);
			for (int y = 0; y < 4; y++)
			{
				for (int x = 0; x < 4; x++)
				{
					// Alpha is 1 only on the central 2×2 pixels, where x and y are both 1 or 2,
					// and 0 elsewhere.
					mask.SetPixel(x, y, new Color(1f, 1f, 1f, x >= 1 && x <= 2 && y >= 1 && y <= 2 ? 1f : 0f));
				}
			}

			BBDecalOrthogonal decal = null;
			DetailCloudMeshDistribute cloud = null;
			DetailObjects objects = null;
			Engine.Build(() =>
			{
				Receiver("Wall", Quad(new Vector3(0f, 0f, 0.5f), 4f, false));
				var go = new GameObject("Decal", typeof(MeshFilter), typeof(MeshRenderer));
				decal = go.AddComponent<BBDecalOrthogonal>();
				decal.findTargetMeshesMethod = BBDecalFindTargetMeshes.FindOnStartAdditive;
				decal.affectLayers = -1;
				decal.Uv1Transform = new BBDecalUVTransform();
				var child = new GameObject("Details");
				child.transform.parent = go.transform;
				cloud = child.AddComponent<DetailCloudMeshDistribute>();
				// The cloud samples the decal's own MeshFilter, whose mesh is built during the
				// same frame.
				cloud.targetMesh = go.GetComponent<MeshFilter>();
				cloud.instanceCount = 12;
				cloud.instanceData = new List<DetailCloudInstanceData>();
				Set(cloud, "_sampleTexture", mask);
				objects = child.AddComponent<DetailObjects>();
				objects.prototypeMesh = new[] { Triangle(0.05f) };
			});
			Engine.RunFrames(1);

			Assert.Equal(12, cloud.instanceData.Count);
			Assert.All(cloud.instanceData, d =>
			{
				Assert.InRange(d.uv.x, 0.12f, 0.44f);
				Assert.InRange(d.uv.y, 0.12f, 0.44f);
				// Position equals UV minus 0.5, so the decal's unit box maps linearly onto UV 0 to
				// 1 on the wall plane.
				Assert.Equal(d.uv.x - 0.5f, d.position.x, 3);
				Assert.Equal(d.uv.y - 0.5f, d.position.y, 3);
				Assert.Equal(0.499f, d.position.z, 3);
				Assert.True(Vector3.Dot(d.direction, Vector3.back) > 0.99f);
			});
			Mesh merged = objects.GetComponent<MeshFilter>().sharedMesh;
			// Twelve instances of a one-triangle prototype merge into 36 vertices and 36 indices.
			Assert.Equal(12 * 3, merged.vertexCount);
			Assert.Equal(12 * 3, merged.triangles.Length);
		}

		[Fact]
		public void S11_RayCastCloudFeedsParticlesAndAreaCloudKeepsFacesWithinTheAngleLimit()
		{
			DetailCloudRayCast rays = null;
			DetailCloudMeshDistribute area = null;
			ParticleSystem particles = null;
			Engine.Build(() =>
			{
				var ground = Receiver("Ground", Quad(new Vector3(0f, 0f, 0f), 1f, false));
				var caster = new GameObject("Rays");
				rays = caster.AddComponent<DetailCloudRayCast>();
				rays.targetMesh = ground.GetComponent<MeshFilter>();
				rays.size = new Vector3(1f, 1f, 2f);
				rays.instanceCount = 8;
				particles = caster.AddComponent<ParticleSystem>();
				// With zero start speed, emitted particles stay where they spawn and can be
				// matched against instance positions.
				particles.startSpeed = 0f;
				caster.AddComponent<DetailParticles>();

				// One mesh combining a flat quad at the origin and a steep quad at x 3.
				var both = Receiver("Both", Combine(Quad(Vector3.zero, 1f, false), Steep(new Vector3(3f, 0f, 0f))));
				area = both.AddComponent<DetailCloudMeshDistribute>();
				area.targetMesh = both.GetComponent<MeshFilter>();
				area.instanceCount = 10;
				Set(area, "_distributionMethod", 0);
				Set(area, "_useAngleLimit", true);
				Set(area, "_angleLimitVector", Vector3.back);
				area.angleLimit = 30f;
			});
			// Called directly rather than by running a frame, so instance data is ready for the
			// checks that follow.
			rays.CalculateDetails();
			area.CalculateDetails();

			Assert.Equal(8, rays.instanceData.Count);
			Assert.All(rays.instanceData, d =>
			{
				Assert.Equal(0f, d.position.z, 3);
				// The ground quad spans −0.5 to 0.5 with UV 0 to 1, so UV = position + 0.5.
				Assert.Equal(d.position.x + 0.5f, d.uv.x, 3);
				Assert.Equal(d.position.y + 0.5f, d.uv.y, 3);
			});
			Engine.RunFrames(30);
			var emitted = new ParticleSystem.Particle[particles.particleCount];
			particles.GetParticles(emitted);
			Assert.InRange(emitted.Length, 4, 5);
			Assert.All(emitted, e => Assert.Contains(rays.instanceData, d => (d.position - e.position).magnitude < Eps));

			Assert.Equal(10, area.instanceData.Count);
			// The steep faces are 60 degrees from Vector3.back, beyond the 30-degree limit, so
			// every instance lands on the flat quad.
			Assert.All(area.instanceData, d => Assert.InRange(d.position.x, -0.5f, 0.5f));
		}

		// --- S14 strips and paths ---

		[Fact]
		public void S14_SegmentAndLineStripsAndStreamTubeBuildTheirMeshes()
		{
			SegmentRenderer strip = null;
			ZENRITOR.Stream stream = null;
			LineSegments lines = null;
			Engine.Build(() =>
			{
				var eye = new GameObject("Camera", typeof(Camera));
				eye.tag = "MainCamera";
				eye.transform.position = new Vector3(0f, 0f, -10f);
				var quad = new GameObject("Lines", typeof(MeshFilter), typeof(MeshRenderer));
				lines = quad.AddComponent<LineSegments>();
				lines.width = 0.5f;
				lines.uLength = 1f;
				Transform from = new GameObject("From").transform, to = new GameObject("To").transform, extra = new GameObject("Extra").transform;
				to.position = new Vector3(4f, 0f, 0f);
				lines.segments = new[]
				{
					new LineSegments.Segment { points = new[] { from, to }, width = 1f, uLength = 1f },
					new LineSegments.Segment { points = new[] { from, to, extra }, width = 1f, uLength = 1f },
				};

				var go = new GameObject("Strip", typeof(MeshFilter), typeof(MeshRenderer));
				strip = go.AddComponent<SegmentRenderer>();
				strip.segments = new List<SegmentRenderer.Segment>();
				strip.width = 0.5f;
				// The indexer returns a segment by name.
				SegmentRenderer.Segment road = strip["road"];
				road.enabled = true;
				road.normal = Vector3.forward;
				road.Points = new[] { new Vector4(0f, 0f, 0f, 1f), new Vector4(2f, 0f, 0f, 1f), new Vector4(2f, 2f, 0f, 1f) };
				SegmentRenderer.Segment ring = strip["ring"];
				ring.enabled = true;
				ring.closed = true;
				ring.normal = Vector3.forward;
				ring.uvMapping = SegmentUVMapping.RelativePlanarMapping;
				ring.Points = new[] { new Vector4(10f, 0f, 0f, 1f), new Vector4(12f, 0f, 0f, 1f), new Vector4(12f, 2f, 0f, 1f), new Vector4(10f, 2f, 0f, 1f) };

				var tube = new GameObject("Stream", typeof(MeshFilter), typeof(MeshRenderer));
				stream = tube.AddComponent<ZENRITOR.Stream>();
				stream.pathSteps = 2;
				stream.profileSteps = 2;
				stream.closedProfile = true;
				stream.uvScale = Vector2.one;
				Set(stream, "profile", new[] { new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(-1f, 0f), new Vector2(0f, -1f) });
				Set(stream, "path", new List<ZENRITOR.Stream.Knot>
				{
					new ZENRITOR.Stream.Knot { position = new Vector3(0f, 0f, 0f) },
					new ZENRITOR.Stream.Knot { position = new Vector3(0f, 0f, 4f) },
					new ZENRITOR.Stream.Knot { position = new Vector3(0f, 0f, 8f) },
				});
			});
			Engine.RunFrames(1);

			Mesh m = strip.GetComponent<MeshFilter>().sharedMesh;
			// The open road's 3 points give 3 vertex pairs (6 vertices, 2 quads, 12 indices). The
			// closed 4-point ring repeats its first pair (10 vertices, 4 quads, 24 indices).
			Assert.Equal(6 + 10, m.vertexCount);
			Assert.Equal(12 + 24, m.triangles.Length);
			Vector3[] v = m.vertices;
			Vector2[] uv = m.uv;
			// Half of width 0.5 offsets each side by 0.25.
			AssertNear(new Vector3(0f, -0.25f, 0f), v[0]);
			AssertNear(new Vector3(0f, 0.25f, 0f), v[1]);
			// At the (2,0) corner the outer vertex is pushed 0.25 along the diagonal between the
			// two segment directions.
			AssertNear(new Vector3(2f + 0.25f * Mathf.Sqrt(0.5f), -0.25f * Mathf.Sqrt(0.5f), 0f), v[2]);
			// Road length 4 over width 0.5 gives u 8 at the end.
			Assert.Equal(new Vector2(8f, 1f), uv[5]);
			// Vertex 14 closes the ring by repeating its first vertex, vertex 6.
			Assert.Equal(v[6], v[14]);
			Assert.All(uv.Skip(6), p => { Assert.InRange(p.x, 0f, 1f); Assert.InRange(p.y, 0f, 1f); });

			Mesh q = lines.GetComponent<MeshFilter>().sharedMesh;
			// Only four vertices are expected, offset ±0.25 by the component's 0.5 width rather
			// than the segments' width of 1.
			Assert.Equal(new[] { new Vector3(0f, -0.25f, 0f), new Vector3(0f, 0.25f, 0f), new Vector3(4f, -0.25f, 0f), new Vector3(4f, 0.25f, 0f) }, q.vertices);
			Assert.Equal(new[] { 0, 1, 2, 1, 3, 2 }, q.triangles);
			Assert.Equal(new Vector2(8f, 1f), q.uv[3]);

			Mesh tube = stream.GetComponent<MeshFilter>().sharedMesh;
			// Three knots at pathSteps 2 give 5 rings. Four closed profile points at profileSteps
			// 2 give 8 steps plus a seam vertex, 9 per ring.
			Assert.Equal(5 * 9, tube.vertexCount);
			Assert.Equal(4 * 8 * 6, tube.triangles.Length);
			Vector3[] t = tube.vertices;
			Vector3[] path = stream.PathPoints;
			for (int ringIndex = 0; ringIndex < 5; ringIndex++)
			{
				// Even indices are the profile's own points at radius 1; the in-between vertices
				// are not checked.
				for (int i = 0; i < 9; i += 2)
				{
					Vector3 p = t[ringIndex * 9 + i];
					Assert.Equal(path[ringIndex].z, p.z, 3);
					Assert.Equal(1f, new Vector2(p.x, p.y).magnitude, 3);
				}
			}
			Assert.Equal(5 * 9, tube.tangents.Length);
		}

		[Fact]
		public void S14_SplinePathsLayDashedQuadsAlongTheirCurves()
		{
			UICatmullPath catmull = null;
			UIBezierPath bezier = null;
			VertexCapture catmullVerts = null, bezierVerts = null;
			Engine.Build(() =>
			{
				var start = new GameObject("Start", typeof(RectTransform)).GetComponent<RectTransform>();
				var end = new GameObject("End", typeof(RectTransform)).GetComponent<RectTransform>();
				var middle = new GameObject("Middle").transform;
				start.position = new Vector3(0f, 0f, 0f);
				middle.position = new Vector3(100f, 100f, 0f);
				end.position = new Vector3(200f, 0f, 0f);

				var a = new GameObject("Catmull", typeof(RectTransform));
				catmull = a.AddComponent<UICatmullPath>();
				catmull.startWidget = start;
				catmull.endWidget = end;
				catmull.intermediatePoints = new[] { middle };
				catmull.dotLength = 20f;
				catmull.dotWidth = 10f;
				catmull.maxSteps = -1;
				var gradient = a.AddComponent<UIGradient>();
				gradient.endPoint = new Vector3(200f, 0f, 0f);
				gradient.endColor = Color.black;
				catmullVerts = a.AddComponent<VertexCapture>();

				var b = new GameObject("Bezier", typeof(RectTransform));
				b.transform.position = new Vector3(0f, 50f, 0f);
				bezier = b.AddComponent<UIBezierPath>();
				bezier.startWidget = start;
				bezier.endWidget = end;
				bezier.startHandleScale = 0f;
				bezier.endHandleScale = 0f;
				bezier.dotLength = 20f;
				bezier.dotWidth = 10f;
				bezier.maxSteps = 4;
				bezierVerts = b.AddComponent<VertexCapture>();
			});
			Engine.RunFrames(1);

			List<UIVertex> dots = catmullVerts.last;
			// Each dot is a 4-vertex quad and one is drawn every other step.
			Assert.Equal(catmull.steps / 2 * 4, dots.Count);
			Assert.True(catmull.steps >= 10);
			for (int i = 0; i < dots.Count; i += 4)
			{
				// Per quad, edge 0–1 spans the dot width 10 and edge 1–2 the dot length 20.
				Assert.Equal(10f, (dots[i].position - dots[i + 1].position).magnitude, 2);
				Assert.Equal(20f, (dots[i + 1].position - dots[i + 2].position).magnitude, 2);
				Assert.Equal(new Vector2(1f, 1f), dots[i + 2].uv0);
			}
			// Red falls from 1 at x 0 to 0 at x 200, the gradient's end point with a black end
			// colour.
			Assert.All(dots, d => Assert.Equal(1f - Mathf.Clamp01(d.position.x / 200f), ((Color)d.color).r, 1));

			List<UIVertex> line = bezierVerts.last;
			Assert.Equal(2 * 4, line.Count);
			// Zero handle scales make a straight line from (0,0) to (200,0); in the path's local
			// space, 50 higher, it lies at y −50, and the dot's half width 5 gives −45 and −55.
			AssertNear(new Vector3(0f, -45f, 0f), line[0].position, 0.5f);
			AssertNear(new Vector3(20f, -55f, 0f), line[2].position, 0.5f);

			catmull.Hide();
			Engine.RunFrames(1);
			// Hide leaves no vertices in the next frame.
			Assert.Empty(catmullVerts.last);
		}

		// --- helpers ---

		public class VertexCapture : BaseVertexEffect
		{
			public List<UIVertex> last = new List<UIVertex>();

			public override void ModifyVertices(List<UIVertex> verts)
			{
				// Stores a copy of the list, so the test reads the vertices of the latest pass
				// even if the caller reuses its list.
				last = new List<UIVertex>(verts);
			}
		}

		// Receiver meshes have normals but no tangents.
		static GameObject Receiver(string name, Mesh mesh)
		{
			var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
			go.GetComponent<MeshFilter>().sharedMesh = mesh;
			var receiver = go.AddComponent<BBDecalReceiver>();
			// All layer bits set, so the receiver accepts every decal.
			Set(receiver, "_layers", (LayerMask)(-1));
			return go;
		}

		// A square facing -Z (towards a decal in front of it), or +Z when flipped.
		static Mesh Quad(Vector3 center, float size, bool flipped)
		{
			float h = size * 0.5f;
			var mesh = new Mesh();
			mesh.vertices = new[] { center + new Vector3(-h, -h), center + new Vector3(-h, h), center + new Vector3(h, h), center + new Vector3(h, -h) };
			mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
			// Reversing the index order flips the face, so RecalculateNormals points the normal
			// the other way.
			mesh.triangles = flipped ? new[] { 0, 2, 1, 0, 3, 2 } : new[] { 0, 1, 2, 0, 2, 3 };
			mesh.RecalculateNormals();
			return mesh;
		}

		// A square tilted 60 degrees away from -Z, about the x axis.
		static Mesh Steep(Vector3 center)
		{
			Quaternion tilt = Quaternion.AngleAxis(60f, Vector3.right);
			var mesh = Quad(Vector3.zero, 1f, false);
			// Rotated about the origin first, then moved to the centre, so the tilt pivots on the
			// quad's own middle.
			mesh.vertices = mesh.vertices.Select(p => center + tilt * p).ToArray();
			mesh.RecalculateNormals();
			return mesh;
		}

		static Mesh Combine(Mesh a, Mesh b)
		{
			var mesh = new Mesh();
			// Identity transforms keep both meshes in their own coordinates, so the second part
			// keeps its offset.
			mesh.CombineMeshes(new[] { new CombineInstance { mesh = a, transform = Matrix4x4.identity }, new CombineInstance { mesh = b, transform = Matrix4x4.identity } });
			return mesh;
		}

		static Mesh Triangle(float size)
		{
			var mesh = new Mesh();
			// Right triangle with legs of the given size; the UVs are all zero.
			mesh.vertices = new[] { Vector3.zero, new Vector3(0f, size, 0f), new Vector3(size, 0f, 0f) };
			mesh.uv = new Vector2[3];
			mesh.triangles = new[] { 0, 1, 2 };
			return mesh;
		}

		static float Area(Mesh mesh)
		{
			Vector3[] v = mesh.vertices;
			int[] t = mesh.triangles;
			float area = 0f;
			// Half the cross-product magnitude of each triangle is summed, so winding does not
			// matter. Example: a unit square split in two gives 0.5 + 0.5.
			for (int i = 0; i < t.Length; i += 3)
			{
				area += Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).magnitude * 0.5f;
			}
			return area;
		}

		static float TriangleArea(BBDecalTriangle t)
		{
			return Vector3.Cross(t.verts[1].position - t.verts[0].position, t.verts[2].position - t.verts[0].position).magnitude * 0.5f;
		}

		static List<BBTileInstanceParameter> Params(float speed)
		{
			return new List<BBTileInstanceParameter> { new BBTileInstanceParameter("speed", speed) };
		}

		// Tile set 0: type 0 full tiles ("Full", with a "speed" parameter), type 1 half tiles with one
		// prefab per corner hash ("H<hash>").
		static BBTileMap TileMap(params BBTileCell[] cells)
		{
			var full = new GameObject("Full");
			var instance = full.AddComponent<BBTileInstance>();
			instance.SetParameter("speed", 0f);
			// Type 0 has one cell definition whose only variant is a prefab of the "Full" object
			// with a "speed" parameter defaulting to 0.
			var fullType = new BBTileTypeDefinition { name = "Ground", tileSetType = BBTileSetType.Basic, tiles = new List<BBTileCellDefinition> { new BBTileCellDefinition { variants = new List<GameObject> { Engine.MakePrefab(full) } } } };
			var halfType = new BBTileTypeDefinition { name = "Grass", tileSetType = BBTileSetType.HalfTile, tiles = new List<BBTileCellDefinition>() };
			// Hashes 1 to 15 each get a prefab named H plus the hash; hash 0 has none.
			for (int hash = 1; hash < 16; hash++)
			{
				halfType.tiles.Add(new BBTileCellDefinition { adjacencyHash = hash, variants = new List<GameObject> { Engine.MakePrefab(new GameObject("H" + hash)) } });
			}
			var set = ScriptableObject.CreateInstance<BBTileSet>();
			Set(set, "tiles", new List<BBTileTypeDefinition> { fullType, halfType });
			var group = ScriptableObject.CreateInstance<BBTileSetGroup>();
			Set(group, "tileSets", new List<BBTileSet> { set });
			var clusters = ScriptableObject.CreateInstance<BBTileClusterSet>();
			clusters.AddCluster();
			foreach (BBTileCell cell in cells)
			{
				// Every cell receives a fresh GUID as its ID before going into the single cluster.
				cell.cellID = Guid.NewGuid().ToString();
				clusters.clusters[0].cells.Add(cell);
			}

			BBTileMap map = null;
			Engine.Build(() =>
			{
				map = new GameObject("Map").AddComponent<BBTileMap>();
				// With this set, the map is given its cluster sets and tile sets inside Build,
				// before it starts.
				map.currentClusterSetOnAwake = true;
				Set(map, "tileClusterSets", new List<BBTileClusterSet> { clusters });
				Set(map, "tileSets", group);
			});
			return map;
		}

		static void AssertTiles(string[] expected, BBTileMap map)
		{
			Assert.Equal(expected.OrderBy(s => s, StringComparer.Ordinal), Tiles(map));
		}

		static string[] Tiles(BBTileMap map)
		{
			// The null check drops children Unity reports as destroyed. Positions print with up to
			// two decimals in invariant culture, so 5.5 stays "5.5" and 2.0 becomes "2".
			return map.transform.Cast<Transform>().Where(t => t != null)
				.Select(t => t.name.Replace("(Clone)", "") + "@" + t.localPosition.x.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "," + t.localPosition.y.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture))
				.OrderBy(s => s, StringComparer.Ordinal).ToArray();
		}

		static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = Eps)
		{
			// Compares the distance between the vectors, and the message shows both.
			Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + " got " + actual);
		}
	}
}
