/*
 * Hex grid cell addressed by row and column, with even columns sitting half a cell lower than odd
 * ones. GetNeighbour maps a direction 0-5 to the adjacent cell, and the other methods build on it
 * to find a direction back or a wedge of cells. Equality and hashing compare row and column only.
 */
using System.Collections.Generic;
using UnityEngine;

public struct GridLocation
{
	public int row;

	public int column;

	public GridLocation(int row, int column)
	{
		this.row = row;
		this.column = column;
	}

	public GridLocation GetNeighbour(int n)
	{
		// Wraps any integer into 0-5, so -1 becomes 5 and 7 becomes 1.
		n = (6 + n % 6) % 6;
		GridLocation result = default(GridLocation);
		// Odd and even columns need separate tables because of the half-cell offset. In both, 0 is
		// row-1 and 3 is row+1 in the same column, with the rest stepping around in order.
		if ((column & 1) == 1)
		{
			switch (n % 6)
			{
			case 0:
				result.row = row - 1;
				result.column = column;
				break;
			case 1:
				result.row = row - 1;
				result.column = column + 1;
				break;
			case 2:
				result.row = row;
				result.column = column + 1;
				break;
			case 3:
				result.row = row + 1;
				result.column = column;
				break;
			case 4:
				result.row = row;
				result.column = column - 1;
				break;
			case 5:
				result.row = row - 1;
				result.column = column - 1;
				break;
			}
		}
		else
		{
			switch (n % 6)
			{
			case 0:
				result.row = row - 1;
				result.column = column;
				break;
			case 1:
				result.row = row;
				result.column = column + 1;
				break;
			case 2:
				result.row = row + 1;
				result.column = column + 1;
				break;
			case 3:
				result.row = row + 1;
				result.column = column;
				break;
			case 4:
				result.row = row + 1;
				result.column = column - 1;
				break;
			case 5:
				result.row = row;
				result.column = column - 1;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the direction that reaches the given cell, or -1 when it is not adjacent, including
	/// when it is the same cell.
	/// </summary>
	public int GetIndexFromNeighbour(GridLocation neighbourLocation)
	{
		for (int i = 0; i < 6; i++)
		{
			GridLocation neighbour = GetNeighbour(i);
			if (neighbour == neighbourLocation)
			{
				return i;
			}
		}
		return -1;
	}

	public override string ToString()
	{
		return $"{row}:{column}";
	}

	public static bool operator ==(GridLocation a, GridLocation b)
	{
		return a.row == b.row && a.column == b.column;
	}

	public static bool operator !=(GridLocation a, GridLocation b)
	{
		return a.row != b.row || a.column != b.column;
	}

	public static bool Equals(GridLocation location1, GridLocation location2)
	{
		return location1.row.Equals(location2.row) && location1.column.Equals(location2.column);
	}

	public override bool Equals(object o)
	{
		if (o == null || !(o is GridLocation))
		{
			return false;
		}
		GridLocation location = (GridLocation)o;
		return Equals(this, location);
	}

	public override int GetHashCode()
	{
		return row.GetHashCode() ^ column.GetHashCode();
	}

	/// <summary>
	/// "3:4" gives row 3, column 4, and "3::4" gives the same because empty parts are dropped. Any
	/// other part count gives 0:0, and a non-numeric part reads as 0.
	/// </summary>
	public static GridLocation Parse(string location)
	{
		GridLocation result = new GridLocation(0, 0);
		string[] parts = location.Split(new char[1] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 2)
		{
			int.TryParse(parts[0], out result.row);
			int.TryParse(parts[1], out result.column);
		}
		return result;
	}

	/// <summary>
	/// Walks radius+1 cells outward along the segment direction, starting with this cell. At step i
	/// it adds floor(i/2) cells on each side along the segment+2 and segment-2 directions. Radius 3
	/// gives 1+1+3+3 = 8 cells.
	/// </summary>
	public List<GridLocation> GetAllGridLocationsForSegment(int segment, int radius)
	{
		List<GridLocation> list = new List<GridLocation>();
		GridLocation rhs = new GridLocation(row, column);
		segment = (6 + segment % 6) % 6;
		for (int i = 0; i <= radius; i++)
		{
			list.Add(rhs);
			GridLocation neighbour = rhs.GetNeighbour(segment + 2);
			GridLocation neighbour2 = rhs.GetNeighbour(segment - 2);
			int sideCount = Mathf.FloorToInt((float)i / 2f);
			for (int j = 0; j < sideCount; j++)
			{
				list.Add(neighbour);
				list.Add(neighbour2);
				neighbour = neighbour.GetNeighbour(segment + 2);
				neighbour2 = neighbour2.GetNeighbour(segment - 2);
			}
			rhs = rhs.GetNeighbour(segment);
		}
		return list;
	}
}
