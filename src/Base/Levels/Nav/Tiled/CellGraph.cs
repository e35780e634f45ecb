/*
 * Stores graph nodes in a dense 3D grid, one slot per cell, and answers position queries by
 * turning a position into cell indices. Nodes and the node size exist only after CreateNodeGrid
 * runs, because the constructor body sets neither. AddNode and RemoveNode place nodes by the cell
 * of their centre. GetNode looks in that cell or in a column of cells around it, and GetNodesAt
 * collects the whole column. Raycast hands the work to NodeGraphRaycast, which calls back into
 * GetNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled
{
    /// <summary>
    /// A graph of cells in a 3D grid, at most one node a cell, for agents that move in all three
    /// dimensions. Index bounds are inclusive on both ends.
    /// </summary>
    public class CellGraph : NodeGraph
    {
        public static readonly DbgContextCellGraph CtxCellGraph = new DbgContextCellGraph(CtxNodeGraph, "CellGraph");

        private Vector3 _nodeSize;

        public Grid3D<GraphNode> Nodes { get; private set; }

        public CellGraph(NavMeshMap map, AABB aabb, Vector3 nodeSize) : base(map, aabb, nodeSize)
        {
        }

        public override DbgContextNodeGraph CtxGraph => CtxCellGraph;
        public override int DimensionsMask => 7;
        public override Vector3 NodeSize => _nodeSize;
        public override Vector3 MinPositionDelta => _nodeSize * 0.5f;

        /// <summary>
        /// The indices of all the cells.
        /// </summary>
        public BoundsInt BoundsInt => Utl.MinMaxBounds(Vector3Int.zero, Nodes.GridMax);

        public override void CreateNodeGrid(AABB aabb, Vector3 nodeSize)
        {
            _nodeSize = nodeSize;
            Nodes = new Grid3D<GraphNode>(aabb, nodeSize);
        }

        public BoundsInt GetBoundsIndices(AABB aabb)
        {
            return Nodes.GetBoundsInt(aabb);
        }

        /// <summary>
        /// The box covering the cells of the indices, outer faces included.
        /// </summary>
        public AABB GetBoundsFromIndices(BoundsInt bounds)
        {
            // Each corner index's position is pushed out by half a node. With a node size of 1,
            // the box runs from Coordinates(min) - 0.5 to Coordinates(max) + 0.5 in each axis.
            return new AABB(Nodes.Coordinates(bounds.min) - _nodeSize * 0.5f, Nodes.Coordinates(bounds.max) + _nodeSize * 0.5f);
        }

        public override IEnumerable<GraphNode> GetNodes(AABB aabb)
        {
            return Nodes.GetInBounds(aabb).Where(n => n != null);
        }

        private bool Inside(Vector3 pos)
        {
            return AABB.Contains(pos);
        }

        /// <summary>
        /// The node of the cell at the position, or with a height delta the nearest node of the
        /// areas within it above or below; null when there is none.
        /// </summary>
        public override GraphNode GetNode(Vector3 pos, NodeAreas areas, NodeObstacle obstacleToIgnore, float heightDelta = -1f, GraphNode.AreasType areasType = GraphNode.AreasType.Effective)
        {
            // Positions outside the graph's AABB return null before Indices is called.
            if (!Inside(pos))
                return null;
            Vector3Int ind = Nodes.Indices(pos);
            // Reach is the number of cells above and below to search. For example, heightDelta 2.5
            // with a node height of 1 gives 3, so rows dy = -3..3 are tried and nodes more than
            // 2.5 from pos.y are dropped. A heightDelta of 0 or below, as by default, gives 0:
            // only the own cell is checked, with no height test.
            int reach = heightDelta > 0f ? Mathf.CeilToInt(heightDelta / _nodeSize.y) : 0;
            GraphNode best = null;
            for (int dy = -reach; dy <= reach; dy++)
            {
                var cell = new Vector3Int(ind.x, ind.y + dy, ind.z);
                if (!BoundsInt.ContainsClosed(cell))
                    continue;
                GraphNode node = Nodes[cell];
                if (node == null || !node.GetAreas(areasType, obstacleToIgnore).Intersects(areas))
                    continue;
                if (reach > 0 && Mathf.Abs(node.Center.y - pos.y) > heightDelta)
                    continue;
                // The strict comparison keeps the first of two equally near nodes, which is the
                // lower one because dy runs upward.
                if (best == null || Mathf.Abs(node.Center.y - pos.y) < Mathf.Abs(best.Center.y - pos.y))
                    best = node;
            }
            return best;
        }

        public override bool GetNodesAt(Vector3 pos, float heightDelta, List<GraphNode> resultNodes)
        {
            resultNodes.Clear();
            if (!Inside(pos))
                return false;
            Vector3Int ind = Nodes.Indices(pos);
            // Scans the full column from the bottom row up, so results come ordered by height. A
            // negative heightDelta takes every node in the column.
            for (int y = 0; y <= Nodes.GridMax.y; y++)
            {
                GraphNode node = Nodes[new Vector3Int(ind.x, y, ind.z)];
                if (node != null && (heightDelta < 0f || Mathf.Abs(node.Center.y - pos.y) <= heightDelta))
                    resultNodes.Add(node);
            }
            return resultNodes.Count > 0;
        }

        public override bool Raycast(Vector3 src, Vector3 dst, NodeAreas areas, NodeObstacle obstacleToIgnore, float heightDelta, bool checkCorners,
            out Vector3 pos, out Vector3 normal, out float distance, GraphNode.AreasType areasType, Func<GraphNode, Vector3, Vector3, bool> nodeVisited = null)
        {
            return NodeGraphRaycast.Cast(this, src, dst, areas, obstacleToIgnore, heightDelta, checkCorners, out pos, out normal, out distance, areasType, nodeVisited);
        }

        public override void AddNode(GraphNode node)
        {
            node.Graph = this;
            // Any node already in that cell is overwritten without notice.
            Nodes[Nodes.Indices(node.Center)] = node;
        }

        public override void RemoveNode(GraphNode node)
        {
            Vector3Int ind = Nodes.Indices(node.Center);
            // Clears the cell only if it still holds this node, so removing a node that was since
            // replaced leaves the newer one in place.
            if (Nodes[ind] == node)
                Nodes[ind] = null;
        }
    }
}
