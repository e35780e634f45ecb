/*
 * Stores one value per cell of an axis-aligned box, addressed either by world position or by cell
 * index. The constructor aligns the box to cell multiples and sizes the array from size divided by
 * cell size. Indices clamps only the upper side to the last cell, and Coordinates maps an index
 * back to the cell centre. GetInBounds(AABB) first clips the query to the grid's own box, then
 * converts it into inclusive index bounds and yields the cells lazily. GetAt with an init delegate
 * fills default-valued cells on first access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled
{
    public class Grid3D<T> : IEnumerable<T>
    {
        private readonly T[,,] _grid;
        public AABB AABB { get; }
        public Vector3 CellSize { get; }

        public Grid3D(AABB aabb, Vector3 cellSize)
        {
            // This uses the cellSize parameter because the CellSize property is assigned
            // afterwards.
            AABB = aabb.AlignedToMultiple(cellSize);
            CellSize = cellSize;
            // Rounding absorbs float error from the division, so a size of 9.9999 with cell 1
            // still gives 10 cells.
            var gridSize = (AABB.Size.Div(CellSize)).RoundToInt();
            _grid = new T[gridSize.x, gridSize.y, gridSize.z];
        }

        public Vector3Int GridMax => new Vector3Int(_grid.GetLength(0) - 1, _grid.GetLength(1) - 1, _grid.GetLength(2) - 1);

        public Vector3Int Indices(Vector3 pos, bool round = false)
        {
            Vector3Int ind;
            if (round)
                ind = (pos - AABB.Min).Div(CellSize).RoundToInt();
            else
                ind = (pos - AABB.Min).Div(CellSize).FloorToInt();
            // Only the upper side is clamped. A position exactly on the max face, such as x = 10
            // with size 10 and cell 1, floors to 10 and becomes 9. Positions below AABB.Min keep
            // negative indices, which throw when used on the array.
            ind = Vector3Int.Min(ind, GridMax);
            return ind;
        }

        public Vector3 Coordinates(Vector3Int ind)
        {
            // Adding half a cell gives the cell centre. For example, index x = 2 with cell 1 and
            // Min 0 gives x = 2.5.
            return AABB.Min + ind.ToVector3().Mul(CellSize) + CellSize / 2;
        }

        public BoundsInt GetBoundsInt(AABB aabb)
        {
            var bounds = Utl.MinMaxBounds(Indices(aabb.Min, round: true), Indices(aabb.Max));
            // For a box thinner than a cell, rounding min and flooring max can cross: x from 2.6
            // to 2.9 gives min 3 and max 2. Pulling min down to max keeps at least one cell.
            bounds.min = Vector3Int.Min(bounds.min, bounds.max);
            return bounds;
        }

        public T GetAt(Vector3Int ind, System.Func<T> init = null)
        {
            if (init != null)
            {
                // As in the other overload, init runs only for a cell still at its default value,
                // and its result is stored.
                if (Global.IsDefaultValue(_grid[ind.x, ind.y, ind.z]))
                {
                    SetAt(ind, init());
                    return _grid[ind.x, ind.y, ind.z];
                }
            }

            return _grid[ind.x, ind.y, ind.z];
        }

        public T GetAt(Vector3 pos, System.Func<T> init = null)
        {
            var ind = Indices(pos);
            return GetAt(ind, init);
        }

        public void SetAt(Vector3Int ind, T val)
        {
            _grid[ind.x, ind.y, ind.z] = val;
        }

        public void SetAt(Vector3 pos, T val)
        {
            var ind = Indices(pos);
            this.SetAt(ind, val);
        }

        public T this[Vector3 pos]
        {
            get => GetAt(pos);
            set => SetAt(pos, value);
        }

        public T this[Vector3Int ind]
        {
            get => GetAt(ind);
            set => SetAt(ind, value);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _grid.Cast<T>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerable<T> GetInBounds(BoundsInt bounds)
        {
            // Both bounds are inclusive here (<=), so the max indices from GetBoundsInt are
            // themselves visited.
            for (var i = bounds.min.x; i <= bounds.max.x; ++i)
            for (var j = bounds.min.y; j <= bounds.max.y; ++j)
            for (var k = bounds.min.z; k <= bounds.max.z; ++k)
                yield return _grid[i, j, k];
        }

        public IEnumerable<T> GetInBounds(AABB aabb)
        {
            // Clipping to the grid's box first keeps the indices inside the array. An empty
            // intersection returns an empty sequence instead of indexing anything.
            aabb = AABB.GetIntersection(aabb);
            if (aabb.IsEmpty)
                return Array.Empty<T>().Enumerate();
            var bounds = GetBoundsInt(aabb);
            return GetInBounds(bounds);
        }
    }
}
