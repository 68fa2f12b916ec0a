/*
 * Defines integer 3D grid coordinates, and a serializable tile cell that adds tile set, type and
 * variant indices, a generated ID and a list of per-cell parameters to them. The cell exposes its
 * coordinates by index, as a Vector3, or as itself through gridReference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BBTileCell : BBGridReference
{
	public int tileSet;

	public int tileType;

	public int tileVariant;

	public string cellID;

	public List<BBTileInstanceParameter> parameters = new List<BBTileInstanceParameter>();

	/// <summary>
	/// Index 0, 1 and 2 map to x, y and z; any other index throws ArgumentException.
	/// </summary>
	public int this[int index]
	{
		get
		{
			if (index == 0)
			{
				return x;
			}
			if (index == 1)
			{
				return y;
			}
			if (index == 2)
			{
				return z;
			}
			throw new ArgumentException("Parameter out of range: " + index, "index");
		}
	}

	public Vector3 position
	{
		get
		{
			return new Vector3(x, y, z);
		}
	}

	public BBGridReference gridReference
	{
		get
		{
			return this;
		}
	}

	public BBTileCell(int x, int y, int z):base(x,y,z)
	{
		cellID = Guid.NewGuid().ToString();
	}

	/// <summary>
	/// Copies coordinates and tile indices only; cellID stays null and parameters gets a new empty
	/// list, whereas the coordinate constructor generates a GUID.
	/// </summary>
	public BBTileCell(BBTileCell copy):base(copy.x, copy.y, copy.z)
	{
		tileSet = copy.tileSet;
		tileType = copy.tileType;
		tileVariant = copy.tileVariant;
	}

	/// <summary>
	/// The offsets are added after the base constructor copies the source coordinates, so (1,2,3)
	/// with offsets (1,0,-1) becomes (2,2,2).
	/// </summary>
	public BBTileCell(BBTileCell copy, int xOffset, int yOffset, int zOffset):base(copy.x, copy.y, copy.z)
	{
		tileSet = copy.tileSet;
		tileType = copy.tileType;
		tileVariant = copy.tileVariant;
		x += xOffset;
		y += yOffset;
		z += zOffset;
	}

}
 
[Serializable]
public class BBGridReference
{
	public int x;
	
	public int y;
	
	public int z;
	
	private static bool Adjacent(int value, int range)
	{
		return Mathf.Abs(value) <= range;
	}

	public BBGridReference(int x, int y, int z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}
	
	/// <summary>
	/// True when every axis differs by at most range, which is a cube check: with range 1, (0,0,0)
	/// and (1,-1,0) are adjacent but (2,0,0) is not.
	/// </summary>
	public bool Adjacent(BBGridReference gridRef, int range)
	{
		return Adjacent(gridRef.x - x, range) && Adjacent(gridRef.y - y, range) && Adjacent(gridRef.z - z, range);
	}

	public override string ToString()
	{
		return string.Format("[BBGridReference] x: {0} y: {1} z: {2}", x, y, z);
	}
}
