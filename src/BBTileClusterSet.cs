/*
 * Holds named clusters of tile cells in a ScriptableObject asset. Clusters are added empty, copied
 * cell by cell, or removed by index, and each of these calls creates the cluster list if it is
 * null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BBTileCluster
{
	public string name;

	public List<BBTileCell> cells;

	public BBTileCluster(string name)
	{
		this.name = name;
		cells = new List<BBTileCell>();
	}

	/// <summary>
	/// Returns new cells only for those whose z equals zOffset, moved by xOffset and by minus
	/// yOffset. The z offset is added as well, so a cell at z 2 with zOffset 2 ends at z 4.
	/// </summary>
	public List<BBTileCell> Offset(int xOffset, int yOffset, int zOffset)
	{
		List<BBTileCell> offsetCells = new List<BBTileCell>();
		for (int i = 0; i < cells.Count; i++)
		{
			if (cells[i].z == zOffset)
			{
				offsetCells.Add(new BBTileCell(cells[i], xOffset, 0 - yOffset, zOffset));
			}
		}
		return offsetCells;
	}
}

public class BBTileClusterSet : ScriptableObject
{
	public List<BBTileCluster> clusters;

	public void AddCluster()
	{
		if (clusters == null)
		{
			clusters = new List<BBTileCluster>();
		}
		clusters.Add(new BBTileCluster("NewCluster"));
	}

	public void CopyCluster(BBTileCluster copyCluster)
	{
		if (clusters == null)
		{
			clusters = new List<BBTileCluster>();
		}
		BBTileCluster newCluster = new BBTileCluster(copyCluster.name);
		newCluster.cells = new List<BBTileCell>();
		for (int i = 0; i < copyCluster.cells.Count; i++)
		{
			// Each cell goes through the copy constructor, so the copies get no cellID and an
			// empty parameter list.
			newCluster.cells.Add(new BBTileCell(copyCluster.cells[i]));
		}
		clusters.Add(newCluster);
	}

	public void RemoveCluster(int index)
	{
		if (clusters == null)
		{
			clusters = new List<BBTileCluster>();
		}
		clusters.RemoveAt(index);
	}
}
