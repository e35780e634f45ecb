using System;
using System.Collections.Generic;
using System.Linq;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled
{
    /// <summary>
    /// A graph of tiles on the ground plane: each tile holds a column of nodes, one for each
    /// surface at that spot, kept in order of height.
    /// </summary>
    public class TileGraph : NodeGraph
    {
        public static readonly DbgContextNodeGraph CtxTileGraph = new DbgContextNodeGraph(CtxNodeGraph, "TileGraph");

        private Vector3 _nodeSize;
        private Grid2D<List<GraphNode>> _tiles;

        public TileGraph(NavMeshMap map, AABB aabb, Vector3 nodeSize) : base(map, aabb, nodeSize)
        {
        }

        public override DbgContextNodeGraph CtxGraph => CtxTileGraph;
        public override int DimensionsMask => 5;
        public override Vector3 NodeSize => _nodeSize;
        // Half a tile on the ground plane; a tile's nodes stand at any height, so y has no step.
        public override Vector3 MinPositionDelta => new Vector3(_nodeSize.x * 0.5f, 0f, _nodeSize.z * 0.5f);

        public Vector2 TileSize => To2D(_nodeSize);

        /// <summary>
        /// The position on the ground plane: x and z.
        /// </summary>
        public static Vector2 To2D(Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }

        public override void CreateNodeGrid(AABB aabb, Vector3 nodeSize)
        {
            _nodeSize = nodeSize;
            _tiles = new Grid2D<List<GraphNode>>(Utl.MinMaxRect(To2D(aabb.Min), To2D(aabb.Max)), To2D(nodeSize));
        }

        private bool InsideXZ(Vector3 pos)
        {
            return pos.x >= AABB.Min.x && pos.x <= AABB.Max.x && pos.z >= AABB.Min.z && pos.z <= AABB.Max.z;
        }

        /// <summary>
        /// The nodes of the tile at the position, lowest first; null outside the graph or where
        /// the tile has none.
        /// </summary>
        public List<GraphNode> GetNodes(Vector3 pos)
        {
            if (!InsideXZ(pos))
                return null;
            return _tiles[To2D(pos)];
        }

        /// <summary>
        /// The range [min, max) of the nodes, sorted by height, with heights from minHeight to
        /// maxHeight; false when none is in it.
        /// </summary>
        public bool GetNodeRange(List<GraphNode> nodes, float minHeight, float maxHeight, out int min, out int max)
        {
            min = 0;
            while (min < nodes.Count && nodes[min].Height < minHeight)
                min++;
            max = min;
            while (max < nodes.Count && nodes[max].Height <= maxHeight)
                max++;
            return max > min;
        }

        public override IEnumerable<GraphNode> GetNodes(AABB aabb)
        {
            AABB inside = AABB.GetIntersection(aabb);
            if (inside.IsEmpty)
                return Enumerable.Empty<GraphNode>();
            // Every tile that the box reaches into, the one holding its max corner too.
            RectInt tiles = Utl.MinMaxRectInt(_tiles.Indices(To2D(inside.Min)), _tiles.Indices(To2D(inside.Max)) + Vector2Int.one);
            return _tiles.GetInRect(tiles)
                .Where(column => column != null)
                .SelectMany(column => column)
                .Where(n => n.Center.y >= inside.Min.y && n.Center.y <= inside.Max.y);
        }

        /// <summary>
        /// The node of the areas nearest in height to the position in its tile; with a height
        /// delta, only within it.
        /// </summary>
        public override GraphNode GetNode(Vector3 pos, NodeAreas areas, NodeObstacle obstacleToIgnore, float heightDelta = -1f, GraphNode.AreasType areasType = GraphNode.AreasType.Effective)
        {
            List<GraphNode> column = GetNodes(pos);
            if (column == null)
                return null;
            GraphNode best = null;
            foreach (GraphNode node in column)
            {
                float dy = Mathf.Abs(node.Center.y - pos.y);
                if (heightDelta >= 0f && dy > heightDelta)
                    continue;
                if (!node.GetAreas(areasType, obstacleToIgnore).Intersects(areas))
                    continue;
                if (best == null || dy < Mathf.Abs(best.Center.y - pos.y))
                    best = node;
            }
            return best;
        }

        public override bool GetNodesAt(Vector3 pos, float heightDelta, List<GraphNode> resultNodes)
        {
            resultNodes.Clear();
            List<GraphNode> column = GetNodes(pos);
            if (column != null)
                resultNodes.AddRange(column.Where(n => heightDelta < 0f || Mathf.Abs(n.Center.y - pos.y) <= heightDelta));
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
            List<GraphNode> column = _tiles.GetAt(To2D(node.Center), () => new List<GraphNode>());
            int index = column.FindIndex(n => n.Height > node.Height);
            column.Insert(index < 0 ? column.Count : index, node);
        }

        public override void RemoveNode(GraphNode node)
        {
            _tiles[To2D(node.Center)]?.Remove(node);
        }
    }
}
