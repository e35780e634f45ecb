/*
 * Stores stacks of heights on a grid of cells over the XZ plane, where each cell holds up to a
 * fixed number of Y values. Values fill from slot 0, and NaN marks the first free slot. The
 * constructor snaps the bounds to half-unit cell centers and whole floors, sizes the array and
 * clears it. Indices and Coordinates convert between world positions and cell indices. AddTile
 * appends a height to a cell, and GetNeightbours gathers every stored height of the neighbouring
 * cells.
 */
using System.Collections.Generic;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Utils {
    public class TileHeights {
        public Bounds Bounds;
        
        public float FloorHeight;
        
        private float[,,] _heights;
        private Vector3   _coordScale;

        public TileHeights(Bounds bounds, float floorHeight = 2.4f) {
            Bounds = bounds;
            FloorHeight = floorHeight;
            // X and Z are snapped so cell centers fall on half units, and Y is truncated toward
            // zero to a multiple of floorHeight; e.g. min.y 5.0 with 2.4 becomes 4.8.
            Bounds.min = new Vector3(Mathf.Floor(Bounds.min.x) + 0.5f, ((int) (Bounds.min.y / floorHeight)) * floorHeight, Mathf.Floor(Bounds.min.z) + 0.5f);
            Bounds.max = new Vector3( Mathf.Ceil(Bounds.max.x) + 0.5f, ((int) (Bounds.max.y / floorHeight)) * floorHeight,  Mathf.Ceil(Bounds.max.z) + 0.5f);
            _coordScale = new Vector3(1, FloorHeight, 1);
            var size = Utl.Div(Bounds.size, _coordScale);
            // Every cell gets at least 7 height slots, however flat the bounds are.
            size.y = Mathf.Max(7, size.y);
            // The layout is [x, z, slot], and the third index is a position in the height stack,
            // not a Y coordinate; e.g. an X span of 0.5 to 10.5 gives 11 cells.
            _heights = new float[Mathf.RoundToInt(size.x) + 1, Mathf.RoundToInt(size.z) + 1, Mathf.RoundToInt(size.y) + 1];
            Clear();
        }

        public Vector3Int Dims() {
            return new Vector3Int(_heights.GetLength(0), _heights.GetLength(1), _heights.GetLength(2));
        }

        public Vector2Int Indices(Vector3 v) {
            // Only X and Z are rounded; e.g. x 3.4 with Bounds.min.x 0.5 gives 2.9, which rounds
            // to index 3. The result is not clamped, so points outside Bounds give negative or
            // too-large indices.
            Vector3 p = Utl.Div(v - Bounds.min, _coordScale);
            Vector2Int ind = new Vector2Int(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.z));
            Vector3Int dim = Dims();
            return ind;
        }

        public Vector3 Coordinates(Vector2Int ind) {
            // Returns the cell's position at height Bounds.min.y.
            return Utl.Mul(new Vector3(ind.x, 0, ind.y), _coordScale) + Bounds.min;
        }

        public void Clear(Bounds? bounds = null)
        {
            if (bounds == null)
                bounds = Bounds;
            
            var dims = Dims();
            
            // Widens the cleared area by one cell on each side, clamped to the grid, so edge cells
            // touched by rounding are reset too.
            var indMin = Vector2Int.Max(Indices(bounds.Value.min) - Vector2Int.one, Vector2Int.zero);
            var indMax = Vector2Int.Min(Indices(bounds.Value.max) + Vector2Int.one, new Vector2Int(dims[0] - 1, dims[1] - 1));
            for (int i = indMin[1]; i <= indMax[1]; i++) {
                for (int j = indMin[0]; j <= indMax[0]; j++) {
                    for (int k = 0; k < dims[2]; k++) {
                        _heights[j, i, k] = float.NaN;
                    }
                }
            }
        }
        
        public void AddTile(Vector3 v)
        {
            Vector2Int ind = Indices(v);
            Vector3Int dims = Dims();
            // Scans for the first NaN slot. The cell must lie inside the grid and have a free
            // slot, because nothing here checks either.
            int k = 0;
            for (; k < dims[2]; k++) {
                if (float.IsNaN(_heights[ind[0], ind[1], k]))
                    break;
            }
            _heights[ind[0], ind[1], k] = v.y;
        }
        
        private void AddHeightsAt(Vector2Int ind, Vector3Int dim, List<Vector3> list)
        {
            // Neighbours that fall off the grid are skipped, which lets callers pass edge cells
            // freely.
            if (ind[0] < 0 || ind[0] >= dim[0] || ind[1] < 0 || ind[1] >= dim[1])
                return;
            
            for (int k = 0; k < dim[2]; k++) {
                float heights = _heights[ind[0], ind[1], k];
                // Stacks are contiguous from slot 0, so the first NaN ends the cell's heights.
                if (float.IsNaN(heights))
                    break;
                var list_item = Coordinates(ind);
                list_item.y = heights;
                list.Add(list_item);
            }
        }
        
        public void GetNeightbours(Vector3 v, List<Vector3> neighbours)
        {
            Vector2Int ind = Indices(v);
            Vector3Int dim = Dims();
            // The cell at v itself is not added; only the cells chosen through Utl.SetX and
            // Utl.SetY contribute heights.
            AddHeightsAt(Utl.SetX(ind, ind.x - 1), dim, neighbours);
            AddHeightsAt(Utl.SetX(ind, ind.x + 1), dim, neighbours);
            AddHeightsAt(Utl.SetY(ind, ind.y - 1), dim, neighbours);
            AddHeightsAt(Utl.SetY(ind, ind.y + 1), dim, neighbours);
        }
    }
}
