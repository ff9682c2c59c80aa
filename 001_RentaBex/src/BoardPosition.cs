/*
 * Stores a grid coordinate as two public integer fields and provides value equality with a
 * matching hash, x-then-y ordering, a four-neighbour adjacency test and two text formats.
 */
using System;

public class BoardPosition
{
	public BoardPosition()
	{
	}
	
	public BoardPosition(int aX, int aY)
	{
		x = aX;
		y = aY;
	}
	
	public BoardPosition(BoardPosition toCopy)
	{
		x = toCopy.x;
		y = toCopy.y;
	}
	
	/// <summary>
	/// True only when pos is exactly one step away horizontally or vertically. From (2,3), the cell
	/// (2,4) counts, while (3,4) and (2,3) do not.
	/// </summary>
	public bool IsAdjacentTo(BoardPosition pos)
	{
		bool flag = false;
		if( pos.x == x - 1 || pos.x == x + 1 )
		{
			if( pos.y == y )
			{
				flag = true;
			}
		}
		if( pos.y == y - 1 || pos.y == y + 1 )
		{
			if( pos.x == x )
			{
				flag = true;
			}
		}
		
		return flag;
	}
	
	public override bool Equals(object aPos)
	{
		if( aPos == null )
		{
			return false;
		}
		else
		{
			BoardPosition boardPosition = aPos as BoardPosition;
			if( boardPosition == null )
			{
				return false;
			}
			return x == boardPosition.x && y == boardPosition.y;
		}
	}
	
	/// <summary>
	/// Mixes x before y, so (1,2) and (2,1) hash differently. Equal positions always hash alike,
	/// which matches Equals.
	/// </summary>
	public override int GetHashCode()
	{
		int num = 269;
		num = num * 47 + x.GetHashCode();
		num = num * 47 + y.GetHashCode();
		return num;
	}
	
	public int CompareTo(BoardPosition other)
	{
		// Sorts by x, and only uses y when the x values are equal.
		return (x != other.x) ? x.CompareTo(other.x) : y.CompareTo(other.y);
	}
	
	public override string ToString()
	{
		return string.Concat(new object[] {
			"{x:",
			x
			, ", y:", y
			, "}"
		});
	}
	
	public string ToString2()
	{
		return string.Concat(new object[] {
			"{",
			x
			, ",", y
			, "}"
		});
	}
	
	public int x;

	public int y;
}
