/*
 * Represents one navigation node: a center point, its area bits, outgoing links to other nodes,
 * and per-obstacle overrides of those bits. Effective areas start from the original areas and
 * apply each obstacle's masked override in list order, optionally skipping one obstacle. Link
 * queries use the areas of a chosen type to pick the cheapest usable link, the free directions and
 * the unobstructed corner quadrants. CheckNodeCorners combines those corners with entry and exit
 * points to decide whether a path may cross the node. The rest draws debug geometry through the
 * graph's debug context, and equality is by reference.
 */
using System;
using System.Collections.Generic;
using Base.Serialization.General;
using Base.Utils;
using Base.Utils.Dbg;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled
{
    [SerializeType]
    public class GraphNode : IEquatable<GraphNode>
    {
        /// <summary>
        /// Effective applies obstacle overrides to the original areas, while Original and Surface
        /// return the stored values unchanged.
        /// </summary>
        public enum AreasType
        {
            Effective,
            Original,
            Surface,
        }
        
        
        [SerializeMember] 
        public Vector3 Center
        {
            get; 
            protected set;
        }

        /// <summary>
        /// Both fields start equal to the constructor's areas; in this class they change only
        /// through their setters.
        /// </summary>
        [SerializeMember] protected NodeAreas _originalAreas;
        [SerializeMember] protected NodeAreas _surfaceAreas;

        public NodeAreas OriginalAreas => _originalAreas;

        public NodeAreas SurfaceAreas => _surfaceAreas;
        
        /// <summary>
        /// Mask says which area bits an obstacle controls, and Value gives those bits; Value bits
        /// outside Mask are ignored when applied.
        /// </summary>
        public struct ObstacleData
        {
            public NodeObstacle Obstacle;
            public NodeAreas Mask;
            public NodeAreas Value;
        }
        
        /// <summary>
        /// Must be set before Directions, NodeSize, the direction queries or any debug drawing is
        /// used, since they all read through it.
        /// </summary>
        public NodeGraph Graph;
        public Directions Directions => Graph.Directions;

        public float Height => Center.y;
        public Vector3 NodeSize => Graph.NodeSize;

        /// <summary>
        /// A node may hold several links to the same neighbour, and the queries below choose among
        /// them.
        /// </summary>
        public readonly List<LinkTarget> Links = new List<LinkTarget>();
        public readonly List<ObstacleData> Obstacles = new List<ObstacleData>();

        protected GraphNode()
        {
        }

        public GraphNode(Vector3 center, NodeAreas areas)
        {
            Center = center;
            _originalAreas = areas;
            _surfaceAreas = areas;
        }

        public NodeAreas GetAreas(AreasType type, NodeObstacle obstacleToIgnore = null)
        {
            switch (type)
            {
                case AreasType.Effective:
                    return GetEffectiveAreas(obstacleToIgnore);
                case AreasType.Original:
                    return _originalAreas;
                case AreasType.Surface:
                    return _surfaceAreas;
                default:
                    throw new InvalidOperationException("Unsupported GridNode.AreasType value");
            }
        }

        public void SetOriginalAreas(NodeAreas areas)
        {
            _originalAreas = areas;
        }

        public void SetSurfaceAreas(NodeAreas surfaceAreas)
        {
            _surfaceAreas = surfaceAreas;
        }

        public void Transform(Matrix4x4 mat)
        {
            Center = mat.MultiplyPoint(Center);
        }

        /// <summary>
        /// Linear search using ==. With create set, a missing obstacle gets an appended entry with
        /// empty Mask and Value and its new index is returned; otherwise a missing obstacle gives
        /// -1.
        /// </summary>
        protected int GetObstacleDataIndex(NodeObstacle obstacle, bool create)
        {
            for (int i = 0; i < Obstacles.Count; i++)
            {
                if (Obstacles[i].Obstacle == obstacle)
                {
                    return i;
                }
            }

            if (!create)
            {
                return -1;
            }

            Obstacles.Add(new ObstacleData()
            {
                Obstacle = obstacle
            });
            return Obstacles.Count - 1;
        }

        protected void AddObstacleData(NodeObstacle obstacle, NodeAreas mask, NodeAreas value)
        {
            int ind = GetObstacleDataIndex(obstacle, true);
            // ObstacleData is a struct, so the entry is copied out, changed and stored back;
            // changing data alone would leave the list untouched.
            var data = Obstacles[ind];
            data.Mask.AreaMask |= mask.AreaMask;
            // Bits inside the new mask take the new value, and other bits keep the old one.
            // Example: Mask 0011 with Value 0001, then mask 0110 with value 0100, gives Mask 0111
            // and Value 0101.
            data.Value.AreaMask = (data.Value.AreaMask & ~mask.AreaMask) | (value.AreaMask & mask.AreaMask);
            Obstacles[ind] = data;
        }
        
        protected void RemoveObstacleData(NodeObstacle obstacle, NodeAreas mask)
        {
            // Removing an obstacle that has no entry does nothing.
            int ind = GetObstacleDataIndex(obstacle, false);
            if (ind < 0)
            {
                return;
            }
            var data = Obstacles[ind];
            data.Mask.AreaMask &= ~mask.AreaMask;
            // The entry is dropped once it controls no bits, so GetEffectiveAreas can take its
            // fast path when no entries remain.
            if (data.Mask.AreaMask == 0)
            {
                Obstacles.RemoveAt(ind);
            }
            else
            {
                Obstacles[ind] = data;
            }
        }
        
        protected NodeAreas CalculateObstacleAreas(NodeObstacle obstacleToIgnore)
        {
            var ret = _originalAreas;
            // Overrides apply in list order, so where two obstacles control the same bit, the one
            // later in the list wins.
            foreach (var d in Obstacles)
            {
                var data = d;
                if (data.Obstacle == obstacleToIgnore)
                {
                    continue;
                }

                ret.AreaMask = (ret.AreaMask & ~data.Mask.AreaMask) | (data.Value.AreaMask & data.Mask.AreaMask);
            }

            return ret;
        }

        public void SetOverrideAreas(NodeObstacle obstacle, NodeAreas mask, NodeAreas? value)
        {
            // A null value clears the given bits from the obstacle's override instead of setting
            // them.
            if (value != null)
            {
                AddObstacleData(obstacle, mask, value.Value);
            }
            else
            {
                RemoveObstacleData(obstacle, mask);
            }
        }

        private NodeAreas GetEffectiveAreas(NodeObstacle obstacleToIgnore)
        {
            // Without overrides the original areas are returned directly, skipping the loop.
            if (Obstacles.Count == 0)
            {
                return _originalAreas;
            }

            return CalculateObstacleAreas(obstacleToIgnore);
        }
        
        public void ClearLinks()
        {
            Links.Clear();
        }

        public void AddLinkTarget(NodeLink link, GraphNode node)
        {
            using (new UnityProfilerScope("AddLinkTarget"))
            {
                // Duplicates are not checked, so the same pair can be added twice and then needs
                // two removals.
                Links.Add(new LinkTarget() {Link = link, Node = node});
            }
        }

        public void RemoveLinkTarget(NodeLink link, GraphNode node)
        {
            using (new UnityProfilerScope("RemoveLinkTarget"))
            {
                // List.Remove drops only the first entry equal to the pair by the struct's
                // field-by-field equality, and a missing pair is ignored.
                Links.Remove(new LinkTarget() {Link = link, Node = node});
            }
        }

        public void SetLinkTarget(NodeLink link, GraphNode node, bool add)
        {
            if (add)
            {
                AddLinkTarget(link, node);
            }
            else
            {
                RemoveLinkTarget(link, node);
            }
        }

        /// <summary>
        /// Considers only links to this neighbour whose own areas, and whose target's areas of the
        /// given type, both intersect areas. Cost is the straight-line distance times CostFactor.
        /// Returns -1 with infinity when no link qualifies.
        /// </summary>
        public int GetMinimumDistanceLinkIndex(GraphNode neighbour, NodeAreas areas, AreasType areasType, NodeObstacle obstacleToIgnore, out float distance)
        {
            distance = float.PositiveInfinity;
            int retInd = -1;
            for (int i = 0; i < Links.Count; i++)
            {
                LinkTarget linkTarget = Links[i];
                if (linkTarget.Node != neighbour ||
                    !areas.Intersects(linkTarget.Link.Areas) ||
                    !areas.Intersects(linkTarget.Node.GetAreas(areasType, obstacleToIgnore)))
                {
                    continue;
                }

                float newDistance = (neighbour.Center - Center).magnitude * linkTarget.Link.CostFactor;
                // Strict comparison keeps the earliest link on ties. Example: with a neighbour 2
                // units away and CostFactors 1.5 then 1, the costs are 3 then 2, so the second
                // link wins.
                if (newDistance >= distance)
                {
                    continue;
                }

                distance = newDistance;
                retInd = i;
            }

            return retInd;
            
        }
        
        
        public float GetDistance(GraphNode neighbour, NodeAreas areas, AreasType areasType, NodeObstacle obstacleToIgnore)
        {
            // Positive infinity means there is no usable link to the neighbour.
            GetMinimumDistanceLinkIndex(neighbour, areas, areasType, obstacleToIgnore, out float distance);
            return distance;
        }

        public NodeLink GetLink(GraphNode neighbour, NodeAreas areas, AreasType areasType, NodeObstacle obstacleToIgnore)
        {
            int linkInd = GetMinimumDistanceLinkIndex(neighbour, areas, areasType, obstacleToIgnore, out float _);
            return linkInd < 0 ? null : Links[linkInd].Link;
        }

        private int DirectionIndexTo(GraphNode other)
        {
            // Takes the signs of the offset to the other node, restricted to active axes; a node
            // at the same place maps to index 13.
            Vector3Int dir = Directions.ToDirectionVector(other.Center - Center);
            int dirInd = Directions.Vector2Index(dir);
            return dirInd;
        }

        public int GetFreeDirectionsMask(NodeAreas areas, AreasType areasType, NodeObstacle obstacleToIgnore)
        {
            int freeDirectionsMask = 0;
            foreach (LinkTarget link in Links)
            {
                // ignore links that also have NavLinks
                if (link.Link.NavLink != null ||
                    !link.Link.Areas.Intersects(areas))
                {
                    continue;
                }
                NodeAreas nodeAreas = link.Node.GetAreas(areasType, obstacleToIgnore);
                if (!nodeAreas.Intersects(areas))
                {
                    continue;
                }
                int dirInd = DirectionIndexTo(link.Node);
                // Several links in the same direction set the same bit.
                freeDirectionsMask |= 1 << dirInd;
            }

            return freeDirectionsMask;
        }

        /// <summary>
        /// A corner counts as unobstructed only when every direction around it is free, including
        /// the diagonal toward it. Example: for mask 5, corner (1,0,1) is index 23 and needs bits
        /// 22 (1,0,0), 14 (0,0,1) and 23 itself.
        /// </summary>
        public int GetUnobstructedCornersMask(NodeAreas areas, AreasType areasType, NodeObstacle obstacleToIgnore)
        {
            int freeDirectionsMask = GetFreeDirectionsMask(areas, areasType, obstacleToIgnore);
            int unobstructedCornersMask = 0;
            foreach (var corner in Directions.Corners)
            {
                int cornerInd = Directions.Vector2Index(corner);
                int mask = Directions.VectorsAroundCornerMask[cornerInd];
                if ((freeDirectionsMask & mask) == mask)
                {
                    unobstructedCornersMask |= 1 << cornerInd;
                }
            }

            return unobstructedCornersMask;
        }
        
        protected Vector3 GetPointAt(float x, float z)
        {
            return new Vector3(x, GetSurfaceY(x, z), z);
        }

        protected void MoveInsideNode(ref Vector3 v)
        {
            // Uses the node box shrunk by a small epsilon, so clamped points land inside it and
            // take a side relative to Center.
            var boundsSize = NodeSize * 0.5f - Utl.Vector3Epsilon;
            v = Vector3.Max(v, Center - boundsSize);
            v = Vector3.Min(v, Center + boundsSize);
        }

        public bool CheckNodeCorners(Vector3 enterPos, Vector3 exitPos, NodeAreas areas, AreasType areasType, NodeObstacle obstacleToIgnore)
        {
            int unobstructedCornersMask =
                GetUnobstructedCornersMask(areas, areasType, obstacleToIgnore);
            DebugDrawCorners(unobstructedCornersMask);
            // With every corner open, any entry and exit pair passes without tracing.
            if (unobstructedCornersMask == Directions.CornersMask)
            {
                return true;
            }

            // Inactive axes are zeroed and both points are clamped into the node, so their offsets
            // from Center give each point's quadrant.
            enterPos = Directions.ToValidDimensions(enterPos);
            exitPos = Directions.ToValidDimensions(exitPos);
            MoveInsideNode(ref enterPos);
            MoveInsideNode(ref exitPos);

            var edv = Directions.ToDirectionVector(enterPos-Center);
            var xdv = Directions.ToDirectionVector(exitPos-Center);

            for (int i = 0; i < 3; i++)
            {
                if (!Directions.ValidDimension(i))
                {
                    continue;
                }
                
                // If both points lie on the middle of an active axis (component 0), the check
                // succeeds at once.
                if (edv[i] == 0 && xdv[i] == 0)
                {
                    return true;
                }
                
                // Otherwise a middle component takes the other point's side, so each point ends up
                // in a definite quadrant.
                if (edv[i] == 0)
                {
                    edv[i] = xdv[i];
                }
                else if (xdv[i] == 0)
                {
                    xdv[i] = edv[i];
                }
            }
                
            var ones = Directions.ToValidDimensions(Vector3Int.one);
            // Maps side -1 to quadrant index 0 and side +1 to 1, with inactive axes staying 0.
            // Example: for mask 5, enter (-1,0,-1) and exit (1,0,1) give (0,0,0) and (1,0,1).
            var enterInd = Utl.Div(edv + ones, 2);
            var exitInd = Utl.Div(xdv + ones, 2);
            var nodeSize = NodeSize * 0.5f;
            var nodeBase = Center - nodeSize;
            // Quadrants are half the node in size and start at the node's minimum corner; each
            // yielded position carries a quadrant index NodeInd.
            foreach (var gridLinePos in GridLine.Enumerate(enterPos, exitPos, enterInd, exitInd, nodeBase, nodeSize))
            {
                // Turns the quadrant index back into a corner vector, for example (1,0,0) into
                // (1,0,-1); any obstructed corner on the way fails the check.
                var dirVector = gridLinePos.NodeInd * 2 - ones;
                int directionInd = Directions.Vector2Index(dirVector);
                    
                if (((unobstructedCornersMask >> directionInd) & 1) == 0)
                {
                    return false;
                }
            }

            return true;
        }
        
        public virtual void DebugDrawCorners(int cornersMask)
        {
            if (!Graph.CtxGraph.Draw)
            {
                return;
            }
            
            // Each corner marker sits a quarter node toward its corner and stays for 5 seconds.
            // Example: a node of size 1 gives an offset of 0.25 and a half-size of 0.075 (0.125 -
            // 0.05).
            var delta = NodeSize / 4;
            var cornetRadius = delta / 2 - NodeSize / 20;
            foreach (var corner in Directions.Corners)
            {
                var cornerInd = Directions.Vector2Index(corner);
                var color = ((cornersMask >> cornerInd) & 1) != 0 ? Color.green : Color.gray;
                var cornerPoint = Center + Utl.Mul(delta, corner);
                DebugDrawAreas(cornerPoint, cornetRadius, color, 5, Graph.CtxGraph.DepthTest);
            }
        }
        
        public virtual void DebugDrawAreas(Vector3 center, Vector3 halfSize, Color color, float duration, bool depthTest)
        {
            // The corners follow the surface through GetSurfaceY and are raised by 5% of the node
            // height, so the outline stays visible above the surface.
            var up = Vector3.up * NodeSize.y * 0.05f;
            var p1 = GetPointAt(center.x - halfSize.x, center.z - halfSize.z) + up;
            var p2 = GetPointAt(center.x - halfSize.x, center.z + halfSize.z) + up;
            var p3 = GetPointAt(center.x + halfSize.x, center.z - halfSize.z) + up;
            var p4 = GetPointAt(center.x + halfSize.x, center.z + halfSize.z) + up;
            
            // Drawing p1, p2, p4, p3 walks the rectangle's edges without crossing its diagonals.
            DbgUtil.DrawLine(Graph.CtxGraph, p1, p2, color, duration, depthTest);
            DbgUtil.DrawLine(Graph.CtxGraph, p2, p4, color, duration, depthTest);
            DbgUtil.DrawLine(Graph.CtxGraph, p4, p3, color, duration, depthTest);
            DbgUtil.DrawLine(Graph.CtxGraph, p3, p1, color, duration, depthTest);
        }

        protected virtual void DebugDrawGizmos(bool depthTest)
        {
        }

        public virtual void DebugDraw(Color[] debugAreaColors, NodeAreas areas)
        {
            var depthTest = Graph.CtxGraph.DepthTest;
            // Only bits that are both requested and present in the node's areas of the context's
            // chosen type are drawn; debugAreaColors needs an entry for each such bit.
            uint mask = areas.AreaMask & GetAreas(Graph.CtxGraph.AreaType, null).AreaMask;
            int i1 = 0;
            var totalBits = Global.CountSetBits(mask);
            if (Graph.CtxGraph.DrawCells)
            {
                for (int i2 = 0; i2 < 32; i2++)
                {
                    if ((mask & (1 << i2)) != 0)
                    {
                        // Each set bit gets a smaller square, shrinking from half the node size
                        // toward 0.02 as more bits are drawn. Example: two bits on a node of size
                        // 1 give 0.5, then 0.26.
                        var debugAreaSize = Vector3.Lerp(NodeSize * 0.5f, Vector3.one * 0.02f, (float) i1 / (float) totalBits);
                        var debugAreaColor = debugAreaColors[i2];
                        DebugDrawAreas(Center, debugAreaSize, debugAreaColor, 0.0f, depthTest);
                        ++i1;
                    }
                }
            }

            DebugDrawGizmos(depthTest);
            
            if (Graph.CtxGraph.DrawLinks)
            {
                float linkDisplacement = Graph.CtxGraph.LinkDisplacement;
                int ln = 0;
                // A link is drawn once per area bit it shares with areas, coloured by that bit. ln
                // counts every arrow, so each arrow is pushed further sideways by ln times
                // LinkDisplacement times the smaller horizontal node size.
                for (int navInd = 0; navInd < 32; ++navInd)
                {
                    foreach (LinkTarget link in Links)
                    {
                        if ((((int) (link.Link.Areas.AreaMask & (ulong) areas.AreaMask) & (1 << navInd)) == 0))
                        {
                            continue;
                        }
                        var displacementOffset = Mathf.Min(NodeSize.x, NodeSize.z) * ln * linkDisplacement;
                        var debugLinkColor = debugAreaColors[navInd];
                        var to = link.Node.Center;
                        var start = Vector3.Lerp(Center, to, 0.2f);
                        var finish = Vector3.Lerp(Center, to, 0.8f);
                        // The sideways direction lies across the link. A vertical link has a zero
                        // cross product with up, so it falls back to right.
                        var offsetDir = Vector3.Cross(finish - start, Vector3.up);
                        if (Utl.IsZero(offsetDir))
                        {
                            offsetDir = Vector3.Cross(finish - start, Vector3.right);
                        }

                        Vector3 offset = offsetDir.normalized * displacementOffset;
                        offset += Vector3.up * NodeSize.y * 0.1f;
                        start += offset;
                        finish += offset;
                        DbgUtil.DrawArrow(Graph.CtxGraph, start, finish, 0.0f, debugLinkColor, 0, depthTest);
                        ln++;
                    }
                }
            }
        }

        /// <summary>
        /// These are flat-surface defaults: normal up and height Center.y everywhere; the drawing
        /// code follows whatever an override returns.
        /// </summary>
        public virtual Vector3 GetSurfaceNormal(float x, float z)
        {
            return Vector3.up;
        }
        
        public virtual float GetSurfaceY(float x, float z)
        {
            return Center.y;
        }

        /// <summary>
        /// Geometry cached by GenerateDebugDrawData: the outline's corner points, link segments,
        /// colour and depth-test flag.
        /// </summary>
        private class DebugDrawProperData
        {
            public Color Color;
            public Vector3[] Corners;
            public List<Vector3[]> LinkWallPoints = new();
            public bool DepthTest = true;
        }

        private DebugDrawProperData _debugDrawProperData = new();
        
        /// <summary>
        /// Equality and hashing are by identity, so two nodes at the same Center stay distinct, and
        /// LinkTarget comparisons match only the same node object.
        /// </summary>
        public bool Equals(GraphNode other)
        {
            return ReferenceEquals(this, other);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            // RuntimeHelpers.GetHashCode gives the identity hash, which stays consistent with the
            // reference Equals.
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return $"[GraphNode {Center}]";
        }

        public void GenerateDebugDrawData(NodeAreas areas, bool depthTest, float min, float max)
        {
            _debugDrawProperData = new DebugDrawProperData();
            // The height test is inclusive at both ends. An out-of-range node adds no outline but
            // keeps links whose target is in range.
            bool inRange = InRange(Center.y, min, max);
            uint mask = areas.AreaMask & GetAreas(Graph.CtxGraph.AreaType, null).AreaMask;
            var points = new List<Vector3>(4);
            var nodeSize = NodeSize * 0.5f;
            if (inRange)
            {
                for (int i2 = 0; i2 < 32; i2++)
                {
                    // The same four outline points are appended once per set area bit, in the p1,
                    // p2, p4, p3 order that traces the edges.
                    if ((mask & (1 << i2)) != 0)
                    {
                        var up = Vector3.up * NodeSize.y * 0.05f;
                        var p1 = GetPointAt(Center.x - nodeSize.x, Center.z - nodeSize.z) + up;
                        var p2 = GetPointAt(Center.x - nodeSize.x, Center.z + nodeSize.z) + up;
                        var p3 = GetPointAt(Center.x + nodeSize.x, Center.z - nodeSize.z) + up;
                        var p4 = GetPointAt(Center.x + nodeSize.x, Center.z + nodeSize.z) + up;
                        points.Add(p1);
                        points.Add(p2);
                        points.Add(p4);
                        points.Add(p3);
                    }
                }
            }

            _debugDrawProperData.Corners = points.ToArray();

            for (int navInd = 0; navInd < 32; ++navInd)
            {
                foreach (LinkTarget link in Links)
                {
                    // As in DebugDraw, a link is recorded once per area bit it shares with areas.
                    if ((((int) (link.Link.Areas.AreaMask & (ulong) areas.AreaMask) & (1 << navInd)) == 0))
                    {
                        continue;
                    }

                    if (!inRange && !InRange(link.Node.Center.y, min, max))
                    {
                        continue;
                    }
                    _debugDrawProperData.LinkWallPoints.Add(new[] {Center, link.Node.Center});
                }
            }

            _debugDrawProperData.Color = new Color(0.0f, 0.8f, 1f, 0.5f);
            _debugDrawProperData.DepthTest = depthTest;
        }

        bool InRange(float value, float min, float max)
        {
            return value >= min && value <= max;
        }
        
        public void DebugDrawProper()
        {
        }
            
        /// <summary>
        /// One outgoing edge: the link and the node it leads to; RemoveLinkTarget matches entries
        /// on both fields.
        /// </summary>
        public struct LinkTarget
        {
            public NodeLink Link;
            public GraphNode Node;
        }
    }
}
