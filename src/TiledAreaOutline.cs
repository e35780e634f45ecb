/*
 * Turns tile samples (a position and a normal per tile) into outline polygons and then merges and
 * cleans those polygons. GetAreasFromTiles snaps each tile and groups it into a slice of
 * near-coplanar tiles. It rasterizes each slice onto a 1-unit xz grid and traces every island's
 * perimeter with MarchingSquares into a list of world points. MergeAreas then works on those lists
 * in place. It joins areas that share points, optionally projects low raised areas down and snaps
 * ground outlines onto them, and offsets every point by caveIn. The Debug* methods only draw
 * lines, and ConsoleProDebug only wraps Debug.Log.
 */
using System.Collections.Generic;
using UnityEngine;

public class TiledAreaOutline
{
	private const float MinY = 0.375f;
	/// <summary>
	/// Equals MinY squared (0.375² = 0.140625), so squared y differences can be compared without a
	/// square root.
	/// </summary>
	private const float MinYSq = 0.140625f;

	private class Tile
	{
		public Vector3 Position;
		public Vector3 Normal;
	}
	/// <summary>
	/// A group of tiles sharing one plane; Min and Max hold the x extent in .x and the z extent in
	/// .y.
	/// </summary>
	private class Slice
	{
		public Plane Plane;
		public Vector2 Min;
		public Vector2 Max;
		public List<Tile> Tiles;
	}

	//convert to int due to floating point errors
	private static Tile SnapTile(Vector3 position, Vector3 normal)
	{
		// Scaling by 10 before rounding snaps to a 0.1 grid, e.g. x = 1.234 becomes 12 and then
		// 1.2.
		var roundPos = Vector3Int.RoundToInt(position * 10f);
		var snapPos  = (Vector3)roundPos;
		snapPos /= 10f;

		// Remainder of the height in tenths modulo 24, so it repeats every 2.4 units; adding 2400
		// keeps it non-negative for roundPos.y down to -2400. E.g. y = 4.9 gives 49 and (2400 +
		// 49) % 24 = 1, which is below 3, so the tile gets Vector3.up.
		int y = (2400 + roundPos.y) % 24;

		if (y < 3 || y > 22)
		{
			return new Tile
			{
				Position = snapPos,
				Normal = Vector3.up
			};
		}

		// Quantizes each normal component to eighths before normalizing, e.g. (0.1, 0.99, 0)
		// becomes (1, 8, 0) and then its unit vector.
		var snapNormal = (Vector3)Vector3Int.RoundToInt(normal * 8f);
		return new Tile
		{
			Position = snapPos,
			Normal = snapNormal.normalized
		};
	}

	/// <summary>
	/// Returns the first slice whose normal is within 0.08 of the tile's (0.0064 is 0.08 squared)
	/// and whose plane lies within 0.3 of the tile (0.09 is 0.3 squared). Otherwise it returns -1.
	/// </summary>
	private static bool GetSliceByPlane(Tile tile, List<Slice> slices, out int sliceIndex)
	{
		for (int i = 0; i < slices.Count; i++)
		{
			//angle between vectors should be close to zero
			Plane plane = slices[i].Plane;
			if ((tile.Normal - plane.normal).sqrMagnitude < 0.0064f)
			{
				float distance = plane.GetDistanceToPoint(tile.Position);

				//distance from point to plane should be close to 0
				if (distance * distance < 0.09f)
				{
					sliceIndex = i;
					return true;
				}
			}
		}

		sliceIndex = -1;
		return false;
	}

	private static Vector3 SnapYToPlane(Vector3 v, Plane plane)
	{
		// Solves normal·v + distance = 0 for y while keeping x and z, so the plane's normal.y must
		// be non-zero.
		v.y = -(v.x * plane.normal.x + v.z * plane.normal.z + plane.distance) / plane.normal.y;
		return v;
	}

	private static Vector3 GetWorldPoint(Slice s, Vector2Int msPoint) => SnapYToPlane(new Vector3(msPoint.x, 0f, msPoint.y), s.Plane);

	private static Bounds GetAreaAABB(List<Vector3> area)
	{
		// Starts from the first point, so the list must not be empty.
		var r = new Bounds(area[0], Vector3.zero);
		foreach (var pt in area)
			r.Encapsulate(pt);
		return r;
	}

	private static void GetAllAreasAABB(List<List<Vector3>> areas, List<Bounds> areaBounds)
	{
		areaBounds.Clear();
		foreach (var a in areas)
			areaBounds.Add(GetAreaAABB(a));
	}

	private static List<Bounds> GetAllAreasAABB(List<List<Vector3>> areas)
	{
		var r = new List<Bounds>();
		GetAllAreasAABB(areas, r);
		return r;
	}

	/// <summary>
	/// Appends to areas without clearing it. The first pass builds slices and their xz extents, and
	/// the second pass traces outlines per slice.
	/// </summary>
	public static void GetAreasFromTiles(Vector3[] positions, Vector3[] normals, List<List<Vector3>> areas)
	{
		List<Slice> slices = new List<Slice>();
		for (int i = 0; i < positions.Length; i++)
		{
			var position = positions[i];
			var normal = normals[i];
			int s;
			var t = SnapTile(position, normal);
			if (GetSliceByPlane(t, slices, out s))
			{
				var a = slices[s];
				// Grows the matched slice's xz extent; the plane itself stays the one made from
				// the slice's first tile.
				a.Min.x = Mathf.Min(a.Min.x, t.Position.x);
				a.Min.y = Mathf.Min(a.Min.y, t.Position.z);
				a.Max.x = Mathf.Max(a.Max.x, t.Position.x);
				a.Max.y = Mathf.Max(a.Max.y, t.Position.z);
				a.Tiles.Add(t);
			}
			else
			{
				Vector2 minMax = new Vector2(t.Position.x, t.Position.z);

				slices.Add(new Slice
				{
					Plane = new Plane(t.Normal, t.Position),	//https://docs.unity3d.com/ScriptReference/Plane.html
					Min = minMax,
					Max = minMax,
					Tiles = new List<Tile>() { t }
				});
			}
		}

		for (int i = 0; i < slices.Count; i++)
		{
			var color = DebugEx.Colors[i % DebugEx.Colors.Length];
			var a = slices[i];
			var min = new Vector2Int(
				(int)Mathf.Floor(a.Min.x),
				(int)Mathf.Floor(a.Min.y)
			);
			var size = new Vector2Int(
				(int)Mathf.Floor(a.Max.x),
				(int)Mathf.Floor(a.Max.y)
			) - min + Vector2Int.one;
			// One byte per grid cell. E.g. Min (2.3, -1.5) and Max (5.0, 0.5) give min (2, -2) and
			// size (4, 3). A tile at x 3.7, z -0.2 then lands in cell (1, 1), index 1 + 1*4 = 5.
			byte[] tiles = new byte[size.x * size.y];
			foreach (var t in a.Tiles)
			{
				var p = new Vector2Int(
					(int)Mathf.Floor(t.Position.x),
					(int)Mathf.Floor(t.Position.z)
				) - min;
				tiles[p.x + p.y * size.x] = 1;
			}

			var marchingSquares = new MarchingSquares(size.x, size.y, tiles);
			var point = Vector2Int.zero;
			for (; point.y < size.y; point.y++)
				for (point.x = 0; point.x < size.x; point.x++)
				{
					// Only filled cells where a perimeter is found start an outline.
					if (tiles[point.x + point.y * size.x] == 0 || !marchingSquares.IdentifyPerimeter(point, out var start, out var deltas))
						continue;

					// start is relative to the slice grid, so min is added back before lifting the
					// point onto the slice plane.
					var outPt = start + min;
					var area = new List<Vector3>() { GetWorldPoint(a, outPt) };

					//1st offset is 0,0 cause we already in there position
					foreach (Vector2Int delta in deltas)
					{
						// Each delta steps to the next outline corner from the previous one, so
						// points accumulate along the perimeter.
						outPt += delta;
						var worldPt = GetWorldPoint(a, outPt);
						area.Add(worldPt);
					}

					marchingSquares.EraseIsland(point, size);

					areas.Add(area);
				}
		}
	}

	public static void DebugDrawArea(List<Vector3> area, Color color, bool skipVertices = false, bool skipIndices = false)
	{
		int count = area.Count;
		for (int i = 0; i < count; i++)
		{
			// The last step uses (i + 1) % count to draw the closing edge back to the first point;
			// lines stay visible for 5 seconds.
			Vector3 from = area[i % count];
			Vector3 to = area[(i + 1) % count];
			Debug.DrawLine(from, to, color, 5f);
		}
		if (!skipVertices)
			for (int i = 0; i < count; i++)
			{
				Vector3 point = area[i];
			}
		if (!skipIndices)
			for (int i = 0; i < count; i++)
			{
				Vector3 point = area[i];
			}
	}

	public static void DebugDrawQuads(List<Vector3[]> quads, float alpha = 1f)
	{
		foreach (var q in quads)
			for (int i = 0; i < 4; i++)
			{
				Color color = Color.white;
				color.a = alpha;
				// & 0x3 wraps index 3 back to 0, so each quad needs at least four points.
				Debug.DrawLine(q[i], q[(i + 1) & 0x3], color, 5f);
			}
	}

	/// <summary>
	/// Corners of a 2x2 square in the xz plane; callers halve them to get a unit tile centred on
	/// its position.
	/// </summary>
	static readonly Vector3[] Quad = new Vector3[]
	{
		new Vector3(-1f, 0,-1f),
		new Vector3(+1f, 0,-1f),
		new Vector3(+1f, 0,+1f),
		new Vector3(-1f, 0,+1f),
	};

	public static void DebugDrawTiles(Vector3[] positions, Vector3[] normals)
	{
		for (int i = 0; i < positions.Length; i++)
		{
			var position = positions[i];
			var normal = normals[i];
			// Uses the raw normal, not SnapTile's snapped one, to tilt the drawn square.
			var plane = new Plane(normal, position);
			for (int j = 0; j < 4; j++)
			{
				var a = SnapYToPlane(position + Quad[j] / 2f, plane);
				var b = SnapYToPlane(position + Quad[(j + 1) % 4] / 2f, plane);
				Debug.DrawLine(a, b, Color.white, 5f);
			}
		}
	}

	public static List<Vector3[]> ConvertToQuads(Vector3[] positions, Vector3[] normals)
	{
		var r = new List<Vector3[]>();
		for (int i = 0; i < positions.Length; i++)
		{
			var position = positions[i];
			var normal = normals[i];
			var plane = new Plane(normal, position);
			var points = new Vector3[4];
			for (int j = 0; j < 4; j++)
			{
				points[j] = SnapYToPlane(position + Quad[j] / 2f, plane);
			}
			r.Add(points);
		}
		return r;
	}

	// auto-assign colors based on debug settings
	public static void DebugDrawAreasAutoColors(List<List<Vector3>> areas, float alpha = 1f, bool skipIndices = false)
	{
		for (int i = 0; i < areas.Count; i++)
		{
			var area = areas[i];
			Color color = DebugEx.Colors[i % DebugEx.Colors.Length];
			color.a = alpha;
			DebugDrawArea(area, color, false, skipIndices);
		}
	}

	/// <summary>
	/// Inserts all of areaB into areaA at pointA, starting with areaB[pointB]. Inserting from the
	/// last offset down leaves them in forward order. E.g. with n = 3 and pointB = 1 the inserted
	/// run is B1, B2, B0 before the old areaA[pointA]. areaA is changed in place.
	/// </summary>
	private static List<Vector3> MergeTouchingAreas(List<List<Vector3>> areas, int areaAIdx, int pointA, int areaBIdx, int pointB)
	{
		var areaA = areas[areaAIdx];
		var areaB = areas[areaBIdx];
		var n = areaB.Count;

		for (int k = n - 1; k >= 0; k--)
		{
			var bidx = (pointB + k) % n;
			areaA.Insert(pointA, areaB[bidx]);
		}
		return areaA;
	}

	private static bool PointsMatch(Vector3 a, Vector3 b)
	{
		var delta = a - b;
		// Same spot if heights differ by less than 0.375 and the xz gap is below about 0.0316
		// (0.001 is its square).
		return delta.y * delta.y < MinYSq && delta.x * delta.x + delta.z * delta.z < 0.001f;
	}

	private static bool PointsTouch(Vector3 a, Vector3 b)
	{
		var delta = a - b;
		var deltaYSq = delta.y * delta.y;
		// Like PointsMatch but the height gap must also exceed 0.01, so it only pairs stacked
		// points at different heights.
		return deltaYSq < MinYSq && deltaYSq > 1e-4f &&
			delta.x * delta.x + delta.z * delta.z < 0.001f;
	}

	private static bool ZoneBoundsIntersect2d(Bounds a, Bounds b)
	{
		a.center = b.center = Vector3.zero;
		a.size = new Vector3(a.size.x, 0f, a.size.z);
		b.size = new Vector3(b.size.x, 0f, b.size.z);
		a.Expand(0.75f);
		b.Expand(0.75f);
		return a.Intersects(b);
	}

	private static bool ZoneBoundsIntersect(int areaAIdx, int areaBIdx, List<Bounds> areasBounds)
	{
		var aabbA = areasBounds[areaAIdx];
		var aabbB = areasBounds[areaBIdx];
		// Expand grows each box's size by 0.75, so boxes up to 0.75 apart on every axis still
		// count as intersecting.
		aabbA.Expand(0.75f);
		aabbB.Expand(0.75f);
		return aabbA.Intersects(aabbB);
	}

	private static bool GetTouchingArea(List<List<Vector3>> areas, List<Bounds> areasBounds, int areaAIdx, out int pointA, out int areaBIdx, out int pointB)
	{
		int n = areas.Count;
		// Checks the other areas in wrapping order, e.g. with four areas and areaAIdx 2 it checks
		// 3, 0, 1. With one area it returns false.
		for (int o = 1; o < n; o++)
		{
			areaBIdx = (areaAIdx + o) % n;
			if (ZoneBoundsIntersect(areaAIdx, areaBIdx, areasBounds))
			{
				var areaA = areas[areaAIdx];
				var areaB = areas[areaBIdx];
				int found = 0;

				for (int i = 0; i < areaA.Count; i++)
					for (int j = 0; j < areaB.Count; j++)
					{
						var pointAA = areaA[i];
						var pointBB = areaB[j];
						if (PointsMatch(pointAA, pointBB))
						{
							pointA = i;
							pointB = j;
							found++;
							// Two matching point pairs are needed; the out indices hold the second
							// pair found.
							if (found == 2)
								return true;
						}
					}
			}
		}

		pointA = -1;
		pointB = -1;
		areaBIdx = -1;

		return false;
	}

	private static void FlattenPairs(List<Vector3> area)
	{
		for (var i = 0; i < area.Count - 1; i++)
		{
			var pointA = area[i];
			for (var j = i + 1; j < area.Count; j++)
			{
				var pointB = area[j];
				if (PointsTouch(pointA, pointB))
				{
					// Both points move to their midpoint, so a stacked pair gets one shared
					// height.
					area[i] = area[j] = (pointA + pointB) / 2f;
				}
			}
		}
	}

	private static void GetPrevNext(List<Vector3> area, int i, out Vector3 prev, out Vector3 next)
	{
		int n = area.Count;
		var pointB = area[i];
		prev = area[(n + i - 1) % n] - pointB;
		next = area[(n + i + 1) % n] - pointB;
	}

	/// <summary>
	/// Finds the first pair of matching points and cuts out the run between them when that run is
	/// the shorter side. E.g. with 10 points, i = 2 and j = 5, indices 2 to 4 are removed and
	/// area[j] stays. It returns after one cut, so the caller repeats it.
	/// </summary>
	private static bool RemoveLoop(List<Vector3> area)
	{
		for (var i = 0; i < area.Count - 1; i++)
		{
			var pointA = area[i];
			for (var j = i + 1; j < area.Count; j++)
			{
				var pointB = area[j];
				if (PointsMatch(pointA, pointB))
				{
					var len = j - i;
					var len2 = area.Count - len;
					if (len <= len2)
					{
						area.RemoveRange(i, len);
						return true;
					}
				}
			}
		}
		return false;
	}

	private static bool RemoveCoverCavity(List<Vector3> area)
	{
		for (var i = area.Count - 1; i >= 3; i--)
		{
			var pointA = area[i];
			var pointB = area[i - 1];
			var pointC = area[i - 2];
			var pointD = area[i - 3];
			var AB = pointA - pointB;
			var BC = pointB - pointC;
			var CD = pointC - pointD;
			var AC = AB.x + CD.x;
			var BD = AB.z + CD.z;
			if (BC.x * BC.x + BC.z * BC.z < 1e-5f &&
				AC * AC + BD * BD < 1e-5f)
			{
				// The higher index is removed first, so i - 2 still points at the second point to
				// drop.
				area.RemoveAt(i - 1);
				area.RemoveAt(i - 2);
				return true;
			}
		}
		return false;
	}

	private static bool RemoveOrphans(List<Vector3> area)
	{
		var previousCount = area.Count;
		// Walks backwards so a removal never shifts the points still to be visited.
		for (var i = area.Count - 1; i >= 0; i--)
		{
			var pointCount = area.Count;
			GetPrevNext(area, i, out var prev, out var next);
			if (prev.y * prev.y < MinYSq &&
				Mathf.Abs(prev.x + prev.z) < 0.001f)
			{
				area.RemoveAt(i);
				continue;
			}
			if (next.y * next.y < MinYSq &&
				Mathf.Abs(next.x + next.z) < 0.001f)
			{
				area.RemoveAt(i);
				continue;
			}
			// Both neighbours at the same xz spot mark an out-and-back spike.
			if (Mathf.Abs(next.x - prev.x) < 0.001f && Mathf.Abs(next.z - prev.z) < 0.001f)
			{
				area.RemoveAt(i);
				continue;
			}
		}
		return area.Count < previousCount;
	}

	public static bool FindTouchingAndMerge(List<List<Vector3>> areas, List<Bounds> areaBounds)
	{
		//1. loop through all areas
		//2. for each compare points with any other area:
		// if distance < threshold then merge (with removal from process areas)
		//* skip points that are 1 apart
		//* remove points that lead back
		bool merged = false;
		bool repeat;
		do
		{
			repeat = false;
			// The scan restarts at index 0 after every merge because indices shift and the merged
			// area may touch further areas.
			for (int areaAIdx = 0; areaAIdx < areas.Count; areaAIdx++)
			{
				var found = GetTouchingArea(areas, areaBounds, areaAIdx, out var pointA, out var areaBIdx, out var pointB);
				if (found)
				{
					//clean up edge bugs that could appear
					var mergedArea = MergeTouchingAreas(areas, areaAIdx, pointA, areaBIdx, pointB);
					FlattenPairs(mergedArea);
					while (RemoveOrphans(mergedArea)) ;

					//still need to remerge because merged area could touch 3 or more areas
					areaBounds[areaAIdx] = GetAreaAABB(mergedArea);
					areaBounds.RemoveAt(areaBIdx);
					areas.RemoveAt(areaBIdx);
					merged = true;
					repeat = true;
					break;
				}
			}
		} while (repeat);
		if (merged)
		{
			for (int areaIdx = 0; areaIdx < areas.Count; areaIdx++)
			{
				var mergedArea = areas[areaIdx];
				while (RemoveLoop(mergedArea)) ;
			}
		}
		return merged;
	}

	private static void CaveInAllAreas(List<List<Vector3>> areas, float caveIn)
	{
		if (caveIn < 1e-4f)
			return;

		for (int areaAIdx = 0; areaAIdx < areas.Count; areaAIdx++)
		{
			var mergedArea = areas[areaAIdx];
			mergedArea = CaveInArea(mergedArea, caveIn);
			areas[areaAIdx] = mergedArea;
		}
	}

	private static List<Vector3> CaveInArea(List<Vector3> mergedArea, float caveIn)
	{
		if (caveIn < 1e-4f)
			return mergedArea;

		int n = mergedArea.Count;
		var newArea = new List<Vector3>();
		// Starting at n keeps (i - 1) % n non-negative.
		for (int i = n; i < n * 2; i++)
		{
			var pointA = mergedArea[(i - 1) % n];
			var pointB = mergedArea[i % n];
			var pointC = mergedArea[(i + 1) % n];
			var AB = pointB - pointA;
			var BC = pointC - pointB;
			var B = AB + BC;
			// AB + BC is the chord from the previous to the next point; (z, -x) turns it 90° in
			// xz. E.g. for A (0,0,0), B (1,0,0), C (1,0,1) the offset is (1,0,-1). With caveIn
			// 0.1, B moves to (1.1, 0, -0.1). Height is unchanged.
			var sum = new Vector3(B.z, 0f, -B.x);
			sum.x = Mathf.Clamp(sum.x, -1f, 1f);
			sum.z = Mathf.Clamp(sum.z, -1f, 1f);
			newArea.Add(mergedArea[i % n] + sum * caveIn);
		}
		return newArea;
	}

	/// <summary>
	/// Each area must be non-empty and is expected to end with a copy of its first point. That
	/// point is stripped for the work and re-added at the end.
	/// </summary>
	public static void MergeAreas(List<List<Vector3>> areas, float caveIn = 0.1f, bool handleLowObstacleIslands = false)
	{
		// remove closing point to make overlapping logic easier to read
		foreach (var a in areas)
			a.RemoveAt(a.Count - 1);

		// for faster access
		var areaBounds = GetAllAreasAABB(areas);

		// merge touching areas
		bool merged = FindTouchingAndMerge(areas, areaBounds);

		// found obstacle?
		if (handleLowObstacleIslands)
		{
			if (merged)
				GetAllAreasAABB(areas, areaBounds);

			// if low, merge it and project
			bool found = ProjectLowObstaclesToGround(areas, areaBounds, out var projected, out var obstacles, out var obstaclesBounds);
			if (found)
			{
				FindTouchingAndMerge(areas, areaBounds);

				foreach (var p in projected)
				{
					areas.Remove(p);
				}

				// Bounds are rebuilt because merging and removal changed the lists.
				GetAllAreasAABB(areas, areaBounds);

				for (int i = 0; i < areas.Count; i++)
				{
					bool hasOutline = MergeObstacles(areas[i], areaBounds[i], obstacles, obstaclesBounds, out var contour);
					if (hasOutline)
					{
						areas[i] = CaveInArea(areas[i], caveIn);
						// CaveInArea keeps the point count and order, so contour indices still
						// line up with the area's points.
						FixSlopesToObstacles(areas[i], contour);
					}
					else
					{
						areas[i] = CaveInArea(areas[i], caveIn);
					}
				}
			}
			else
			{
				// make cleaner outline
				CaveInAllAreas(areas, caveIn);
			}
		}
		else
		{
			// make cleaner outline
			CaveInAllAreas(areas, caveIn);
		}

		// restore closing point
		foreach (var a in areas)
			a.Add(a[0]);
	}

	private static void FixSlopesToObstacles(List<Vector3> area, bool[] contour)
	{
		// Walks backwards so an insert after currIdx leaves the lower indices and their contour
		// flags in place.
		for (int i = area.Count - 1; i >= 0; i--)
		{

			var nextIdx = (i + 1) % area.Count;
			var currIdx = (i) % area.Count;

			if (contour[nextIdx] && !contour[currIdx])
			{
				// next is snapped
				var next = area[nextIdx];
				var curr = area[currIdx];
				// The midpoint takes the unsnapped point's height, so the height change happens on
				// the snapped half. E.g. curr (0,0,0) unsnapped and next (1,0.3,0) snapped insert
				// (0.5,0,0).
				var middleShared = new Vector3((next.x + curr.x) / 2f, curr.y, (next.z + curr.z) / 2f);
				area.Insert(currIdx + 1, middleShared);
			}
			else if (contour[currIdx] && !contour[nextIdx])
			{
				// curr is snapped
				var next = area[nextIdx];
				var curr = area[currIdx];
				var middleShared = new Vector3((curr.x + next.x) / 2f, next.y, (curr.z + next.z) / 2f);
				area.Insert(currIdx + 1, middleShared);
			}
		}
	}

	private static bool MergeObstacles(List<Vector3> area, Bounds areaBounds, List<List<Vector3>> obstacles, List<Bounds> obstaclesBounds, out bool[] contour)
	{
		contour = new bool[area.Count];
		int found = obstacles.Count;
		// Walks backwards so RemoveAt skips nothing. The obstacles list is shared across calls, so
		// a matched obstacle is not used again for later areas.
		for (int obstacleIdx = obstacles.Count - 1; obstacleIdx >= 0; obstacleIdx--)
		{
			var obstacle = obstacles[obstacleIdx];
			var obstacleArea = area;
			var obstacleAABB = obstaclesBounds[obstacleIdx];
			var areaAABB = areaBounds;
			int merges = 0;
			if (ZoneBoundsIntersect2d(obstacleAABB, areaAABB))
			{
				for (int i = 0; i < obstacleArea.Count; i++)
				{
					int iA = i;
					int iB = (i + 1) % obstacleArea.Count;
					var pointA = obstacleArea[iA];
					var pointB = obstacleArea[iB];

					for (int j = 0; j < obstacle.Count; j++)
					{
						int jA = j;
						int jB = (j + 1) % obstacle.Count;
						var outPtA = obstacle[jA];
						var outPtB = obstacle[jB];
						var deltaA = outPtA - pointA;
						var deltaB = outPtB - pointB;
						//snap all points of area that match the obstacle
						if (deltaA.x * deltaA.x + deltaA.z * deltaA.z < 0.001f &&
							deltaB.x * deltaB.x + deltaB.z * deltaB.z < 0.001f &&
							deltaA.y >= 0 && deltaB.y >= 0 &&
							deltaA.y < 2f && deltaB.y < 2f)
						{
							obstacleArea[iA] = outPtA;
							obstacleArea[iB] = outPtB;
							contour[iA] = true;
							contour[iB] = true;
							merges++;
							break;
						}
					}
				}
			}

			if (merges > 0)
				obstacles.RemoveAt(obstacleIdx);
		}

		// True if this call used any obstacle.
		return obstacles.Count < found;
	}

	private static bool IsLowObstacle(Bounds b)
	{
		// Height of the bottom above the last multiple of 2.4, in [0, 2.4). E.g. min.y 3.0 gives
		// 0.6, which with a height under 0.2 counts as low; min.y 4.9 gives 0.1 and does not.
		float top = Mathf.Repeat(b.min.y, 2.4f);
		return b.size.y < 0.2f && top > 0.2f && top < 2.2f && b.size.y < 2f;
	}

	private static bool ProjectLowObstaclesToGround(List<List<Vector3>> areas, List<Bounds> areaBounds, out List<List<Vector3>> projected, out List<List<Vector3>> obstacles, out List<Bounds> obstaclesBounds)
	{
		projected = new List<List<Vector3>>();
		obstacles = new List<List<Vector3>>();
		obstaclesBounds = new List<Bounds>();
		// Walks backwards so removing index i leaves the unvisited lower indices valid, and areas
		// appended at the end are not revisited.
		for (int i = areas.Count - 1; i >= 0; i--)
		{
			var a = areas[i];
			var aabb = areaBounds[i];

			if (IsLowObstacle(aabb))
			{
				var area = new List<Vector3>(a);
				for (int j = 0; j < area.Count; j++)
				{
					var pt = area[j];

					// Rounds each height to the nearest multiple of 2.4, e.g. 3.0 / 2.4 = 1.25,
					// which rounds to 1, giving 2.4.
					int n = Mathf.RoundToInt(pt.y / 2.4f);
					area[j] = new Vector3(pt.x, n * 2.4f, pt.z);
				}
				var newAABB = GetAreaAABB(area);
				areas.Add(area);
				areaBounds.Add(newAABB);
				// The copy goes into areas and projected as the same list object. The original
				// outline and its bounds become an obstacle.
				projected.Add(area);
				obstacles.Add(a);
				obstaclesBounds.Add(aabb);
				areas.RemoveAt(i);
				areaBounds.RemoveAt(i);
			}
		}
		return projected.Count > 0;
	}
}

public static class ConsoleProDebug
{
	public static void Clear()
	{
	}

	public static void LogToFilter(string inLog, string inFilterName)
	{
		// Appends a second line, tagged CPAPI, carrying a command with the filter name after the
		// logged text.
		UnityEngine.Debug.Log(inLog + "\nCPAPI:{\"cmd\":\"Filter\" \"name\":\"" + inFilterName + "\"}");
	}

	public static void Watch(string inName, string inValue)
	{
		UnityEngine.Debug.Log(inName + " : " + inValue + "\nCPAPI:{\"cmd\":\"Watch\" \"name\":\"" + inName + "\"}");
	}

	public static void Search(string inText)
	{
		UnityEngine.Debug.Log("\nCPAPI:{\"cmd\":\"Search\" \"text\":\"" + inText + "\"}");
	}
}
