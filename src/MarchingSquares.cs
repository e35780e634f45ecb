using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Traces the perimeters of islands in a byte grid using marching squares.
/// </summary>
public class MarchingSquares
{
    private byte[] data;
    private int width;
    private int height;

    /// <summary>
    /// Sentinel for "no position", returned when no perimeter was found.
    /// </summary>
    public static readonly Vector2Int Vector2IntNone = new Vector2Int(9999999, 9999999);

    // directions
    public static readonly Vector2Int E = new Vector2Int(1, 0);
    public static readonly Vector2Int N = new Vector2Int(0, -1);
    public static readonly Vector2Int W = new Vector2Int(-1, 0);
    public static readonly Vector2Int S = new Vector2Int(0, 1);
    public static readonly Vector2Int SE = new Vector2Int(1, 1);
    public static readonly Vector2Int SW = new Vector2Int(-1, 1);
    public static readonly Vector2Int NW = new Vector2Int(-1, -1);
    public static readonly Vector2Int NE = new Vector2Int(1, -1);

    public class PathVector
    {
        public Vector2Int direction;
        public Vector2Int sampler;
        public Vector2Int inset;
        public int lookup;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MarchingSquares"/> class.
    /// </summary>
    /// <param name="width">The width of the image.</param>
    /// <param name="height">The height of the image.</param>
    /// <param name="data">A byte buffer of size 'width * height'.</param>
    public MarchingSquares(int width, int height, byte[] data)
    {
        this.width = width;
        this.height = height;
        this.data = data;
    }

	public int GetWidth() 
	{
		return width;
	}

	public int GetHeight()
	{
		return height;	
	}

	public byte[] GetData()
	{
		return data;
	}

	/// <summary>
	/// Based on the start point, find the contours around the entire island.
	/// </summary>
	/// <returns><c>true</c>, a perimeter was identified<c>false</c>.</returns>
	/// <param name="start">Start position in pixel space.</param>
	/// <param name="origin">Origin where path was identified.</param>
	/// <param name="path">The path that was identified if there is one.</param>
    public bool IdentifyPerimeter(Vector2Int start, out Vector2Int origin, out IList<Vector2Int> path, string error = null)
    {
        origin = Vector2IntNone;
        path = null;

		if (start.x < 0) start.x = 0;
		if (start.x > width) start.x = width;
		if (start.y < 0) start.y = 0;
		if (start.y > height) start.y = height;

        // A 4-bit case code for the 2x2 block whose top-left is (x,y) in the padded space IsSet
        // defines. 0 is all empty and 15 is all filled, and neither lies on an edge.
        int value = Value(start.x, start.y);

        // Ignore unitialized sample, and sample within the image
        if (value == 0 || value == 15)
            return false;


		// There is perimeter here!
		List<Vector2Int> chainedPerimeter = new List<Vector2Int>();

		int x = start.x;
		int y = start.y;

		Vector2Int previous = Vector2IntNone;

		// Keep marching until arriving back at start
        do
        {
            Vector2Int direction;

            switch (Value(x, y))
            {
                case 1: direction = N; break;
                case 2: direction = E; break;
                case 3: direction = E; break;
                case 4: direction = W; break;
                case 5: direction = N; break;
				// Saddle cases 6 and 9 use the previous step to decide which side to pass. Without
				// it the tracer could cut across between diagonal islands.
				case 6: direction = previous == N ? W : E; break;
                case 7: direction = E; break;

                case 8: direction = S; break;
				case 9: direction = previous == E ? N : S; break;
                case 10: direction = S; break;
                case 11: direction = S; break;

				case 12: direction = W; break;
                case 13: direction = N; break;
                case 14: direction = W; break;

                // Unreachable for an edge sample, but it stops the loop if the walk ever lands on
                // a code of 0 or 15.
                default:
                    return false;
            }

            chainedPerimeter.Add(direction);

            x += direction.x;
            y += direction.y;
            previous = direction;
        }
		while (x != start.x || y != start.y);

        origin = new Vector2Int(start.x, start.y);
        path = chainedPerimeter;

		return true;
    }

	/// <summary>
	/// Starts from the first set byte in row-major order. Storage (x,y) maps to sample (x,y), whose
	/// lower-right cell is that pixel, so the block has code 8 and lies on the edge.
	/// </summary>
	public bool IdentifyPerimeter(out Vector2Int origin, out IList<Vector2Int> path)
	{
		origin = Vector2IntNone;
		path = null;

		int size = width * height;
		for (int i = 0; i < size; i++)
		{
			if (data[i] != 0)
			{
				Vector2Int rasterStorageCoordinate = new Vector2Int(i % width, i / width);
				return IdentifyPerimeter( rasterStorageCoordinate, out origin, out path);
			}
		}

		return false;
	}

    /// <summary>
    /// Erase the island containing the given point by flood filling it.
    /// </summary>
    /// <param name="pt">Starting position within the data to erase.</param>
	/// <param name="size">Dimensions of the data.</param>
	public void EraseIsland(Vector2Int pt, Vector2Int size)
    {
        // A stack-based flood fill, so large islands don't cause recursion depth problems. The
        // fill is 4-connected, so diagonal-only neighbours survive.
        var queue = new Stack<Vector2Int>();
		queue.Push(pt);

		while (queue.Count > 0)
        {
            var p = queue.Pop();
			if (p.x >= size.x || p.x < 0 || p.y >= size.y || p.y < 0)
				continue;

			int index = p.x + p.y * size.x;
			if (data[index] == 0)
				continue;

            data[index] = 0;

            queue.Push(new Vector2Int(p.x - 1, p.y));
            queue.Push(new Vector2Int(p.x + 1, p.y));
            queue.Push(new Vector2Int(p.x, p.y - 1));
            queue.Push(new Vector2Int(p.x, p.y + 1));
        }
    }

    private int Value(int x, int y)
    {
        int v = 0;
        if (IsSet(x + 0, y + 0)) v |= 1;
        if (IsSet(x + 1, y + 0)) v |= 2;
        if (IsSet(x + 0, y + 1)) v |= 4;
        if (IsSet(x + 1, y + 1)) v |= 8;
        return v;
    }

    private bool IsSet(int x, int y)
    {
        // Sample coordinates are offset by one, with a one-cell empty border on all sides. Sample
        // (1,1) is data[0], and x=0 or x=width+1 is always empty, which closes every perimeter.
        return x > 0 && x <= width && y > 0 && y <= height && data[(y - 1) * width + (x - 1)] != 0;
    }
}
