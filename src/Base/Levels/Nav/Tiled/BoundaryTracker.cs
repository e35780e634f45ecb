using System.Collections.Generic;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled
{
    /// <summary>
    /// Keeps the seams between pieces of recorded nav data: each piece's faces as slabs one node
    /// thick on either side, kept inside the graph's bounds.
    /// </summary>
    public class BoundaryTracker
    {
        private readonly Vector3 _nodeSize;
        private readonly AABB _bounds;
        private readonly List<AABB> _pieces = new List<AABB>();

        public BoundaryTracker(Vector3 nodeSize, AABB bounds)
        {
            _nodeSize = nodeSize;
            _bounds = bounds;
        }

        public void Add(AABB piece)
        {
            _pieces.Add(piece);
        }

        public IEnumerable<AABB> GetAllBoundaries()
        {
            foreach (AABB piece in _pieces)
            {
                for (int axis = 0; axis < 3; axis++)
                {
                    foreach (float face in new[] { piece.Min[axis], piece.Max[axis] })
                    {
                        Vector3 min = piece.Min;
                        Vector3 max = piece.Max;
                        min[axis] = face - _nodeSize[axis];
                        max[axis] = face + _nodeSize[axis];
                        AABB slab = _bounds.GetIntersection(new AABB(min, max));
                        if (!slab.IsEmpty)
                            yield return slab;
                    }
                }
            }
        }
    }
}
