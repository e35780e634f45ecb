using System;
using System.Collections.Generic;
using System.Linq;
using Base.Build;
using Base.Serialization.General;
using Base.Utils.Dbg;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled
{
    [CreateAssetMenu(fileName = "CellGraphBuilderDef", menuName = "Defs/Levels/Nav/CellGraphBuilderDef")]
    public class CellGraphBuilderDef : NodeGraphBuilderDef
    {
        public float CellCastRadiusRatio = 0.75f;

        public override Type GetExpectedSceneDataType()
        {
            return typeof(CellGraphBuilderSceneData);
        }
    }

    [Serializable]
    [SerializeType]
    [SceneDataDefType(typeof(CellGraphBuilderSceneDataDef))]
    public class CellGraphBuilderSceneData : NodeGraphBuilderSceneData
    {
        [SerializeMember]
        [HideInInspector]
        public List<CellNodeData> CellNodes;

        public override void AddToBuilder(NodeGraphBuilder builder, Vector3 position, Quaternion rotation)
        {
            // The recorded cell centres are mapped through the placement transform so a prefab
            // placed at a new position or rotation lands its cells in place.
            Matrix4x4 mat = GetRecordedToCurrentMatrix(position, rotation);
            // Every cell starts with the builder's full area mask; only centres and open
            // directions are stored per cell.
            NodeAreas navAreaMask = new NodeAreas(builder.NavAreas.AreaMask);
            foreach (CellNodeData cellNodeData in CellNodes)
            {
                CellNode node = new CellNode(mat.MultiplyPoint(cellNodeData.Center), navAreaMask)
                {
                    FreeDirections = cellNodeData.FreeDirections
                };
                builder.NodeGraph.AddNode(node);
            }
        }

        public override void RecordFromBuilder(NodeGraphBuilder builder, Vector3 position, Quaternion rotation,
            AABB referenceAABB)
        {
            base.RecordFromBuilder(builder, position, rotation, referenceAABB);

            // Takes every node inside the graph's bounds; the cast throws if any node there is not
            // a CellNode.
            CellNodes = builder.NodeGraph.GetNodes(builder.NodeGraph.AABB).Cast<CellNode>().Select(c => new CellNodeData()
            {
                Center = c.Center,
                FreeDirections = c.FreeDirections
            }).ToList();
        }
    }

    public class CellGraphBuilderSceneDataDef : SceneDataDef

    {
        public CellGraphBuilderSceneData CellGraphBuilderSceneData;

        public override SceneData SceneData
        {
            get
            {
                return CellGraphBuilderSceneData;
            }
            set
            {
                CellGraphBuilderSceneData = (CellGraphBuilderSceneData) value;
            }
        }
    }
}
