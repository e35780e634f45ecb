/*
 * Samples points along the segment at fixed steps and tracks the node each sample falls in. The
 * corner check and the visit callback run once per node, over the stretch from where the segment
 * entered that node to the first sample beyond it. A hit is reported at the last sample that still
 * had a node, with the normal pointing back along the ray.
 */
using System;
using UnityEngine;

namespace Base.Levels.Nav.Tiled
{
    /// <summary>
    /// Walks a segment through a node graph in steps of half a node, and stops where no node of
    /// the areas is found, where a node's corners block the way, or where the visit callback
    /// refuses a node.
    /// </summary>
    public static class NodeGraphRaycast
    {
        public static bool Cast(NodeGraph graph, Vector3 src, Vector3 dst, NodeAreas areas, NodeObstacle obstacleToIgnore, float heightDelta, bool checkCorners,
            out Vector3 pos, out Vector3 normal, out float distance, GraphNode.AreasType areasType, Func<GraphNode, Vector3, Vector3, bool> nodeVisited)
        {
            Vector3 delta = dst - src;
            float length = delta.magnitude;
            Vector3 dir = length > 0f ? delta / length : Vector3.zero;
            // The step is half the smallest node dimension, but at least 0.001. For example, a
            // node size of (1, 0.5, 1) gives 0.25.
            float step = Mathf.Max(1e-3f, Mathf.Min(graph.NodeSize.x, Mathf.Min(graph.NodeSize.y, graph.NodeSize.z)) * 0.5f);
            GraphNode current = graph.GetNode(src, areas, obstacleToIgnore, heightDelta, areasType);
            Vector3 enter = src;
            Vector3 previous = src;
            // t is clamped to length, so the last sample lands exactly on dst. A zero-length
            // segment runs a single pass at src.
            for (float t = 0f; ; t = Mathf.Min(t + step, length))
            {
                Vector3 point = src + dir * t;
                GraphNode node = graph.GetNode(point, areas, obstacleToIgnore, heightDelta, areasType);
                bool leaving = node != current || t >= length;
                if (current != null && leaving)
                {
                    bool blocked = (checkCorners && !current.CheckNodeCorners(enter, point, areas, areasType, obstacleToIgnore))
                        || (nodeVisited != null && !nodeVisited(current, enter, point));
                    if (blocked)
                        return Hit(src, previous, dir, out pos, out normal, out distance);
                    enter = point;
                }
                // A start that lies in no node stops here on the first pass, with distance 0.
                if (node == null)
                    return Hit(src, previous, dir, out pos, out normal, out distance);
                current = node;
                previous = point;
                if (t >= length)
                    break;
            }
            pos = dst;
            normal = Vector3.zero;
            distance = length;
            return false;
        }

        private static bool Hit(Vector3 src, Vector3 at, Vector3 dir, out Vector3 pos, out Vector3 normal, out float distance)
        {
            pos = at;
            normal = -dir;
            distance = (at - src).magnitude;
            return true;
        }
    }
}
