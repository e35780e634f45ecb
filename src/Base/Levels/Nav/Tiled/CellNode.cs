/*
 * Extends the graph node with a 27-bit set of free directions, one bit per index from
 * Directions.Vector2Index, set through SetDirectionFree and read through IsDirectionFree. The
 * debug drawing outlines the cell as a box and, when the context asks for it, draws one arrow per
 * free direction.
 */
using System.Linq;
using Base.Serialization.General;
using Base.Utils.Dbg;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled
{
    [SerializeType]
    public class CellNode : GraphNode
    {
        /// <summary>
        /// Bit i stands for the direction Index2Vector(i), and index 13 is the zero vector.
        /// Example: (1,0,-1) has index 21, so its bit is 1 &lt;&lt; 21.
        /// </summary>
        [SerializeMember] 
        public volatile int FreeDirections;

        protected CellNode()
        {
        }

        public CellNode(Vector3 center, NodeAreas areas) : base(center, areas)
        {
        }

        public bool IsDirectionFree(int dir)
        {
            return (FreeDirections & (1 << dir)) != 0;
        }
        
        public void SetDirectionFree(int dir, bool free)
        {
            if (free)
            {
                FreeDirections |= 1 << dir;
            }
            else
            {
                FreeDirections &= ~(1 << dir);
            }
        }

        public override void DebugDrawAreas(Vector3 center, Vector3 halfSize, Color color, float duration, bool depthTest)
        {
            // The box is centred on the node's Center at 90% of the full size 2 * halfSize, so
            // neighbouring cells stay visibly apart.
            var bounds = new Bounds(Center, halfSize * 2 * 0.9f);
            DbgUtil.DrawBounds(CellGraph.CtxCellGraph, bounds, Quaternion.identity, color, duration, depthTest);
        }
        
        protected override void DebugDrawGizmos(bool depthTest)
        {
            base.DebugDrawGizmos(depthTest);
            if (CellGraph.CtxCellGraph.DrawCellDirections)
            {
                // First throws if no builder of the TiledNav owns this graph; that builder
                // supplies the index-to-vector table.
                CellGraphBuilder builder = (CellGraphBuilder) ((TiledNav) Graph.NavMeshMap.INavMesh).NodeBuilders.First(b =>
                    b.NodeGraph == Graph);
                for (int i = 0; i < 27; i++)
                {
                    if (IsDirectionFree(i))
                    {
                        // The arrow spans 30% of the node size along each axis of the direction,
                        // and its head is 5% of the smallest node dimension.
                        Vector3 delta = Utl.Mul(builder.Directions.Index2Vector(i).ToVector3(), Graph.NodeSize) * 0.3f;
                        DbgUtil.DrawArrow(CellGraph.CtxCellGraph, Center, Center + delta,
                            Utl.Min(Graph.NodeSize) * 0.05f, Color.blue, 0, depthTest);
                    }
                }
            }
        }
    }
}
