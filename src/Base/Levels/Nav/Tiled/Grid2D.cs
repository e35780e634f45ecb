/*
 * Stores one value per tile of a rectangular 2D area in a plain array and maps world positions to
 * tile indices by subtracting the aligned rect's minimum and dividing by the tile size. The
 * constructor first aligns the rect outward to tile multiples and then sizes the array from it.
 * Position-based accessors go through Indices, and index-based accessors go straight to the array.
 * Passing an init delegate to GetAt fills an empty cell lazily. Enumerating the grid walks the
 * whole array in row-major order, while GetInRect yields only a sub-range of it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled
{
    public class Grid2D<T> : IEnumerable<T>
    {
        public Rect Rect { get; }
        public Vector2 TileSize { get; }

        private readonly T[,] _grid;

        public Grid2D(Rect rect, Vector2 tileSize)
        {
            TileSize = tileSize;
            // AlignRect reads TileSize, so TileSize has to be assigned before this line.
            Rect = AlignRect(rect);
            // The +1 gives one more slot than there are whole tiles, so a position exactly on the
            // max edge still has a cell. For example, x from 0 to 10 with tile 2 gives 6 rows, and
            // x = 10 floors to index 5.
            var rows = Mathf.RoundToInt((Rect.max.x - Rect.min.x) / TileSize.x) + 1;
            var cols = Mathf.RoundToInt((Rect.max.y - Rect.min.y) / TileSize.y) + 1;
            _grid = new T[rows, cols];
        }

        public Rect AlignRect(Rect rect)
        {
            // Min is floored and max is ceiled, so the aligned rect always contains the input. For
            // example, with tile 2, min 3.5 becomes 2 and max 7.1 becomes 8.
            var min = new Vector2Int(Mathf.FloorToInt(rect.min.x / TileSize.x), Mathf.FloorToInt(rect.min.y / TileSize.y));
            var max = new Vector2Int(Mathf.CeilToInt(rect.max.x / TileSize.x), Mathf.CeilToInt(rect.max.y / TileSize.y));
            return Utl.MinMaxRect(min.Mul(TileSize), max.Mul(TileSize));
        }

        /// <summary>
        /// Nothing is clamped. Positions outside Rect give negative or too-large indices, and these
        /// throw IndexOutOfRangeException when used on the array. Rounding picks the nearest tile
        /// corner, and the default floor picks the tile that contains pos.
        /// </summary>
        public Vector2Int Indices(Vector2 pos, bool round = false)
        {
            var lpos = new Vector2(pos.x - Rect.xMin, pos.y - Rect.yMin);
            Vector2Int ind;
            if (round)
                ind = new Vector2Int(Mathf.RoundToInt(lpos.x / TileSize.x), Mathf.RoundToInt(lpos.y / TileSize.y));
            else
                ind = new Vector2Int(Mathf.FloorToInt(lpos.x / TileSize.x), Mathf.FloorToInt(lpos.y / TileSize.y));
            return ind;
        }

        public T GetAt(Vector2 pos, System.Func<T> init = null)
        {
            var ind = Indices(pos);
            return GetAt(ind, init);
        }

        public void SetAt(Vector2 pos, T val)
        {
            var ind = Indices(pos);
            _grid[ind.x, ind.y] = val;
        }

        public T GetAt(Vector2Int ind, System.Func<T> init = null)
        {
            if (init != null)
            {
                // init runs only while the cell still holds what Global.IsDefaultValue treats as
                // default. Its result is stored, so later calls return it without calling init
                // again.
                if (Global.IsDefaultValue(_grid[ind.x, ind.y]))
                {
                    SetAt(ind, init());
                    return _grid[ind.x, ind.y];
                }
            }

            return _grid[ind.x, ind.y];
        }

        public void SetAt(Vector2Int ind, T val)
        {
            _grid[ind.x, ind.y] = val;
        }

        public T this[Vector2 pos]
        {
            get => GetAt(pos);
            set => SetAt(pos, value);
        }

        public T this[Vector2Int ind]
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

        public IEnumerable<T> GetInRect(Rect rc)
        {
            // The min corner is rounded and the max corner is floored, so the range favours tiles
            // that lie mostly inside rc.
            var recti = Utl.MinMaxRectInt(Indices(rc.min, round: true), Indices(rc.max));
            return GetInRect(recti);
        }

        public IEnumerable<T> GetInRect(RectInt rc)
        {
            // The range is half-open: cells at rc.max.x or rc.max.y are not yielded. Because this
            // is a lazy iterator, an out-of-range index throws only when the sequence is
            // enumerated.
            for (var x = rc.min.x; x < rc.max.x; ++x)
            for (var y = rc.min.y; y < rc.max.y; ++y)
                yield return _grid[x, y];
        }
    }
}
