/*
 * Builds, for each set of active axes, the neighbour offsets a grid node can link along and the
 * corner quadrants those offsets surround. An axis mask picks the active axes (bit 0 x, bit 1 y,
 * bit 2 z), and inactive axes are forced to zero in every vector. Offsets in -1..1 per axis map to
 * indices 0..26 and back, so a direction set fits in one int. Get hands out one shared instance
 * per mask, built on first use.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled
{
    public class Directions
    {
        /// <summary>
        /// One slot per 3-bit mask, so a mask passed to Get must lie in 0..7; slots fill lazily.
        /// </summary>
        private static Directions[] _directions = new Directions[8];

        public static Directions Get(int validDimensionsMask)
        {
            var ret = _directions[validDimensionsMask];
            if (ret == null)
            {
                ret = new Directions(validDimensionsMask);
                _directions[validDimensionsMask] = ret;
            }

            return ret;
        }

        public int DimensionsMask { get; }
        public int CornersMask { get; }

        public readonly Vector3Int[] Vectors;
        public readonly Vector3Int[] Corners;
        public readonly int[] VectorsAroundCornerMask;

        public Directions(int validDimensionsMask)
        {
            DimensionsMask = validDimensionsMask;
            Vectors = GetVectors(Vector3Int.one).ToArray();
            Corners = GetVectors(Vector3Int.one * 2).ToArray();
            _index2Vector = Enumerable.Range(0, 27).Select(Index2VectorInternal).ToArray();
            // One bit per corner index: the 8 diagonal corners for mask 7, and the 4 corners
            // (±1,0,±1) for mask 5 (x and z).
            CornersMask = Corners.Aggregate(0, (m, v) => m | 1 << Vector2Index(v));
            VectorsAroundCornerMask = GetVectorsAroundCornerMask();
        }

        private readonly Vector3Int[] _index2Vector;
        
        public Vector3Int Index2Vector(int ind)
        {
            return _index2Vector[ind];
        }
        
        public int Vector2Index(Vector3Int dir)
        {
            // Treats x, y, z as base-3 digits shifted from -1..1 to 0..2. Example: (1,0,-1) gives
            // (2*3+1)*3+0 = 21, and the zero vector gives 13.
            return ((dir.x + 1) * 3 + dir.y + 1) * 3 + dir.z + 1;
        }

        /// <summary>
        /// Inverse of Vector2Index that peels z, then y, then x off the base-3 digits: 21 gives z =
        /// -1, the remaining 7 gives y = 0, and the remaining 2 gives x = 1.
        /// </summary>
        private static Vector3Int Index2VectorInternal(int dirInd)
        {
            Vector3Int ret = Vector3Int.zero;
            ret.z = (dirInd % 3) - 1;
            dirInd /= 3;
            ret.y = (dirInd % 3) - 1;
            dirInd /= 3;
            ret.x = (dirInd) - 1;
            return ret;
        }

        public Vector3Int ToDirectionVector(Vector3 vec)
        {
            Vector3Int dv = new Vector3Int((int) Utl.Sign(vec.x, 1e-5f),
                (int) Utl.Sign(vec.y, 1e-5f),
                (int) Utl.Sign(vec.z, 1e-5f));
            return ToValidDimensions(dv);
        }

        public Vector3Int ToValidDimensions(Vector3Int vec)
        {
            return new Vector3Int(DimensionFactor(0) * vec.x, 
                DimensionFactor(1) * vec.y, 
                DimensionFactor(2) * vec.z);
        }
        
        public Vector3 ToValidDimensions(Vector3 vec)
        {
            return new Vector3(DimensionFactor(0) * vec.x, 
                DimensionFactor(1) * vec.y, 
                DimensionFactor(2) * vec.z);
        }

        private int DimensionFactor(int dim)
        {
            return (DimensionsMask >> dim) & 1;
        }

        public bool ValidDimension(int dim)
        {
            return DimensionFactor(dim) != 0;
        }

        private void GetDimensionRange(int dim, out int start, out int end)
        {
            // An inactive axis gets the range 0..0, so loops over it run once with that component
            // at zero.
            start = -1 * DimensionFactor(dim);
            end = 1 * DimensionFactor(dim);
        }

        /// <summary>
        /// With step 1 this yields every nonzero offset on the active axes (26 for mask 7, 8 for
        /// mask 5). With step 2 it visits only the ends -1 and 1 of each active axis, which gives
        /// the corners.
        /// </summary>
        private IEnumerable<Vector3Int> GetVectors(Vector3Int delta)
        {
            GetDimensionRange(0, out int startX, out int endX);
            GetDimensionRange(1, out int startY, out int endY);
            GetDimensionRange(2, out int startZ, out int endZ);
            
            Vector3Int v = Vector3Int.zero;
            for (v.x = startX; v.x <= endX; v.x += delta.x)
            {
                for (v.y = startY; v.y <= endY; v.y += delta.y)
                {
                    for (v.z = startZ; v.z <= endZ; v.z += delta.z)
                    {
                        if (v != Vector3Int.zero)
                        {
                            yield return v;
                        }
                    }
                }
            }
        }

        private int[] GetVectorsAroundCornerMask()
        {
            // The array is indexed by direction index, not by corner order, and entries for
            // non-corner indices stay 0.
            int[] vectorsAroundCornerMask = new int[27];
            foreach (Vector3Int corner in Corners)
            {
                int mask = 0;
                foreach (Vector3Int vec in Vectors)
                {
                    bool adjecent = true;
                    for (int i = 0; i < 3; i++)
                    {
                        // A vector belongs to a corner unless it points the opposite way on some
                        // axis. Example: for mask 7, corner (1,1,1) collects the 7 vectors with no
                        // negative component; for mask 5, corner (1,0,1) collects (1,0,0), (0,0,1)
                        // and (1,0,1).
                        if (corner[i] * vec[i] < 0)
                        {
                            adjecent = false;
                            break;
                        }
                    }
                    if (adjecent)
                    {
                        mask |= 1 << Vector2Index(vec);
                    }
                }
                int ind = Vector2Index(corner);
                vectorsAroundCornerMask[ind] = mask;
            }

            return vectorsAroundCornerMask;
        }
    }
}
