/*
 * Walks, in order, the grid cells that the segment from src to dst passes through. Each step finds
 * the parameter t at which the line reaches the next cell border on each axis, takes the smallest,
 * and advances the index on every axis whose crossing matches it, so a corner crossing steps
 * several axes at once. Each TileOnLine holds one cell index and the t range within 0 to 1 spent
 * inside it. The caller supplies the start and end cell indices, the grid origin and the cell
 * size. GetEnumerator returns a copy of the struct, so foreach can use it directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled
{
    public static class GridLine
    {
        public static GridLineEnumerator Enumerate(Vector3 src, Vector3 dst, Vector3Int srcInd, Vector3Int dstInd, Vector3 gridBase, Vector3 gridSize)
        {
            return new GridLineEnumerator(src, dst, srcInd, dstInd, gridBase, gridSize);
        }
    }

    public struct GridLineEnumerator : IEnumerator<GridLineEnumerator.TileOnLine>
    {
        public static float Eps = 0.0001f;

        private TileOnLine _current;
        public TileOnLine Current => _current;
        object IEnumerator.Current => Current;

        /// <summary>
        /// NodeInd is the cell, and TEnter and TExit are fractions of the segment from src to dst.
        /// </summary>
        public struct TileOnLine
        {
            public Vector3Int NodeInd;
            public float TEnter;
            public float TExit;
        }

        private Vector3Int _srcInd;
        private Vector3Int _dstInd;
        private Vector3 _delta;
        private Vector3 _src;
        private Vector3Int _borderInd;
        private Vector3Int _deltaInd;

        private Vector3 _gridBase;
        private Vector3 _gridSize;
        private Vector3Int _ind;
        private float _tCur;

        public GridLineEnumerator GetEnumerator()
        {
            return this;
        }

        public GridLineEnumerator(Vector3 src, Vector3 dst, Vector3Int srcInd, Vector3Int dstInd, Vector3 gridBase, Vector3 gridSize)
        {
            _gridBase = gridBase;
            _gridSize = gridSize;
            _delta = dst - src;
            _src = src;
            _srcInd = srcInd;
            _dstInd = dstInd;
            // Per-axis step direction, taken from the sign of the delta with a 1e-5 tolerance.
            _deltaInd = new Vector3Int((int)Utl.Sign(_delta.x, 1e-5f), (int)Utl.Sign(_delta.y, 1e-5f), (int)Utl.Sign(_delta.z, 1e-5f));
            // Moving in the positive direction, the next border is the cell's far face (index +
            // 1); otherwise it is the near face (index). For example, cell 3 with size 1 and base
            // 0 gives a border at 4 going +x and at 3 going -x.
            _borderInd = new Vector3Int(_delta.x > 1e-5f ? 1 : 0, _delta.y > 1e-5f ? 1 : 0, _delta.z > 1e-5f ? 1 : 0);
            _ind = srcInd;
            _tCur = 0;
            _current = new TileOnLine();
        }

        /// <summary>
        /// Trace with src (0.5,0.5,0.5), dst (2.5,0.5,0.5), base 0 and size 1. Cell 0 gets t 0 to
        /// 0.25, cell 1 gets 0.25 to 0.75, and cell 2 gets 0.75 to 1 once t is capped at 1. The
        /// next call returns false.
        /// </summary>
        public bool MoveNext()
        {
            // The _tCur > 0 check lets the first call still emit a cell, because _current starts
            // at index (0,0,0), which may equal _dstInd.
            if (_current.NodeInd == _dstInd && _tCur > 0)
                return false;
            if (_tCur >= 1)
                return false;

            var ind = _ind;
            var nextBorderCoord = _gridBase + new Vector3((_ind.x + _borderInd.x), (_ind.y + _borderInd.y), (_ind.z + _borderInd.z )).Mul(_gridSize);

            // Axes with a near-zero delta never cross a border. Infinity keeps them out of the
            // minimum.
            var xt = float.PositiveInfinity;
            var yt = float.PositiveInfinity;
            var zt = float.PositiveInfinity;
            if (!_delta.x.IsZero(1e-5f))
                xt = (nextBorderCoord.x - _src.x) / _delta.x;
            if (!_delta.y.IsZero(1e-5f))
                yt = (nextBorderCoord.y - _src.y) / _delta.y;
            if (!_delta.z.IsZero(1e-5f))
                zt = (nextBorderCoord.z - _src.z) / _delta.z;

            // t is capped at 1, so the last cell exits at the segment's end and the following call
            // stops.
            var t = Mathf.Min(Mathf.Min(xt, yt), Mathf.Min(zt, 1));

            // The tolerance comparison lets a border hit shared by several axes advance all of
            // them in one step.
            if (Utl.Equals(t, xt, 1e-5f))
                ind.x += _deltaInd.x;
            if (Utl.Equals(t, yt, 1e-5f))
                ind.y += _deltaInd.y;
            if (Utl.Equals(t, zt, 1e-5f))
                ind.z += _deltaInd.z;

            // Current reports the cell just crossed, and the advanced index is kept for the next
            // call.
            _current.NodeInd = _ind;
            _current.TEnter = _tCur;
            _current.TExit = t;

            _ind = ind;
            _tCur = t;

            return true;
        }

        public void Reset()
        {
            _ind = _srcInd;
            _tCur = 0;
            _current = new TileOnLine();
        }

        public void Dispose()
        {
        }
    }
}
