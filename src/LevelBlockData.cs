using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tile set a LevelBlock is built from: groups of nine-slice tile meshes, one tile size, and
/// which block options the set supports. Group 0 (the first listed when none has index 0) is the
/// base; any piece a group lacks comes from the base.
/// </summary>
public class LevelBlockData : ScriptableObject {
	/// <summary>
	/// Slots in the order of LevelBlock's flags, 1 to 9, read row by row from the top left.
	/// </summary>
	public enum Slot {
		TopLeftCorner,
		TopEdge,
		TopRightCorner,
		LeftEdge,
		Center,
		RightEdge,
		BottomLeftCorner,
		BottomEdge,
		BottomRightCorner
	}

	[Serializable]
	public class GroupDefinition {
		public string name;
		public int groupIndex;

		/// <summary>
		/// A feature is a strip of tiles inside the block. It is closed by its terminators, the
		/// groups placed at its left and right ends; a terminator that is itself a feature carries
		/// the strip on.
		/// </summary>
		public bool feature;
		[LevelBlockGroup(false, true)]
		public int leftTerminator = -1;
		[LevelBlockGroup(false, true)]
		public int rightTerminator = -1;

		/// <summary>
		/// One mesh per Slot; a missing collision mesh falls back to the render mesh.
		/// </summary>
		public Mesh[] meshes = new Mesh[9];
		public Mesh[] collisionMeshes = new Mesh[9];

		public GroupDefinition LeftDefinition(LevelBlockData data) {
			return data.GetGroup(leftTerminator);
		}

		public GroupDefinition RightDefinition(LevelBlockData data) {
			return data.GetGroup(rightTerminator);
		}

		public Mesh GetMesh(Slot slot, bool collisionMesh) {
			int index = (int)slot;
			Mesh mesh = null;

			if (collisionMesh && collisionMeshes != null && index < collisionMeshes.Length) {
				mesh = collisionMeshes[index];
			}

			if (mesh == null && meshes != null && index < meshes.Length) {
				mesh = meshes[index];
			}

			return mesh;
		}
	}

	[SerializeField]
	private float _tileSize = 1f;

	public bool allowCustomColors = true;
	public bool allowFeatures = true;
	public bool allowProfiles = true;

	public List<GroupDefinition> groups = new List<GroupDefinition>();

	public float TileSize {
		get { return _tileSize; }
	}

	public List<GroupDefinition> Groups {
		get { return groups; }
	}

	public List<GroupDefinition> Features {
		get { return groups.FindAll(g => g.feature); }
	}

	/// <summary>
	/// A set without groups or with no tile size cannot build a block.
	/// </summary>
	public bool Invalid() {
		return _tileSize <= 0f || groups == null || groups.Count == 0;
	}

	public GroupDefinition GetGroup(int groupIndex) {
		if (groupIndex < 0 || groups == null) {
			return null;
		}
		return groups.Find(g => g.groupIndex == groupIndex);
	}

	public Mesh TopLeftCorner(int group, bool collisionMesh) {
		return Tile(group, Slot.TopLeftCorner, collisionMesh);
	}

	public Mesh TopEdge(int group, bool collisionMesh) {
		return Tile(group, Slot.TopEdge, collisionMesh);
	}

	public Mesh TopRightCorner(int group, bool collisionMesh) {
		return Tile(group, Slot.TopRightCorner, collisionMesh);
	}

	public Mesh LeftEdge(int group, bool collisionMesh) {
		return Tile(group, Slot.LeftEdge, collisionMesh);
	}

	public Mesh Center(int group, bool collisionMesh) {
		return Tile(group, Slot.Center, collisionMesh);
	}

	public Mesh RightEdge(int group, bool collisionMesh) {
		return Tile(group, Slot.RightEdge, collisionMesh);
	}

	public Mesh BottomLeftCorner(int group, bool collisionMesh) {
		return Tile(group, Slot.BottomLeftCorner, collisionMesh);
	}

	public Mesh BottomEdge(int group, bool collisionMesh) {
		return Tile(group, Slot.BottomEdge, collisionMesh);
	}

	public Mesh BottomRightCorner(int group, bool collisionMesh) {
		return Tile(group, Slot.BottomRightCorner, collisionMesh);
	}

	/// <summary>
	/// The group's mesh for the slot, else the base group's; null when neither has one.
	/// </summary>
	public Mesh Tile(int group, Slot slot, bool collisionMesh) {
		GroupDefinition definition = GetGroup(group);
		Mesh mesh = (definition != null) ? definition.GetMesh(slot, collisionMesh) : null;

		if (mesh == null) {
			GroupDefinition baseGroup = GetGroup(0) ?? ((groups != null && groups.Count > 0) ? groups[0] : null);
			if (baseGroup != null) {
				mesh = baseGroup.GetMesh(slot, collisionMesh);
			}
		}

		return mesh;
	}
}
