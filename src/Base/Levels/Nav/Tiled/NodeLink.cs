/*
 * A traversable connection between two points or two specific graph nodes, registered on the nodes
 * it joins. SetToTiles adds or removes that registration; every property setter removes it,
 * changes the field and re-adds it only if it was registered before, so node state follows the
 * edit. Setting an endpoint position forgets both specific nodes, turning the link into a position
 * link whose nodes are looked up with GetNodesAt.
 */
using System.Collections.Generic;
using Base.Serialization.General;
using Base.Utils;
using UnityEngine;

namespace Base.Levels.Nav.Tiled {
  [SerializeType]
  public class NodeLink {
    [SerializeMember] Vector3 _sourcePos;
    [SerializeMember] Vector3 _targetPos;
    [SerializeMember] GraphNode _sourceNode;
    [SerializeMember] GraphNode _targetNode;
    /// <summary>
    /// Not serialized; records whether the link is currently registered on nodes, so a loaded link
    /// starts unregistered.
    /// </summary>
    bool _addedToNodes;
    [SerializeMember] bool _bidirectional;
    [SerializeMember] NodeAreas _nodeAreas;
    [SerializeMember] public float CostFactor = 1;

    /// <summary>
    /// While null, SetToTiles does nothing.
    /// </summary>
    public NodeGraph Graph;
    public NavLink NavLink { get; set; }

    public Vector3 SourcePos {
      get => _sourcePos;
      set {
        bool wasAdded = _addedToNodes;
        SetToTiles(false);
        _sourceNode = null;
        _targetNode = null;
        _sourcePos = value;
        SetToTiles(wasAdded);
      }
    }

    public Vector3 TargetPos {
      get => _targetPos;
      set {
        bool wasAdded = _addedToNodes;
        SetToTiles(false);
        _sourceNode = null;
        _targetNode = null;
        _targetPos = value;
        SetToTiles(wasAdded);
      }
    }

    public bool Bidirectional {
      get => _bidirectional;
      set {
        bool wasAdded = _addedToNodes;
        SetToTiles(false);
        _bidirectional = value;
        SetToTiles(wasAdded);
      }
    }

    public NodeAreas Areas {
      get => _nodeAreas;
      set {
        bool wasAdded = _addedToNodes;
        SetToTiles(false);
        _nodeAreas = value;
        SetToTiles(wasAdded);
      }
    }

    /// <summary>
    /// Only the node constructor sets both nodes; position links resolve nodes on each SetToTiles
    /// call.
    /// </summary>
    public bool LinksSpecificTiles => (_sourceNode != null) && (_targetNode != null);

    protected NodeLink() {}

    public NodeLink(GraphNode srcNode, GraphNode dstNode, NodeAreas areas) {
      _sourceNode = srcNode;
      _sourcePos = _sourceNode.Center;
      _targetNode = dstNode;
      _targetPos = _targetNode.Center;
      // Goes through the Areas setter, but with Graph still null and the flag false, nothing is
      // registered until SetToTiles(true) is called later.
      Areas = areas;
    }

    public NodeLink(Vector3 src, Vector3 dst, NodeAreas areas) {
      _sourcePos = src;
      _targetPos = dst;
      Areas = areas;
    }

    /// <summary>
    /// Endpoints tied to a node take that node's center; only free positions go through the matrix.
    /// </summary>
    public void Transform(Matrix4x4 mat) {
      _sourcePos = _sourceNode?.Center ?? mat.MultiplyPoint(_sourcePos);
      _targetPos = _targetNode?.Center ?? mat.MultiplyPoint(_targetPos);
    }

    public void SetToTiles(bool add) {
      // Returning when the state already matches keeps add and remove calls paired.
      if (_addedToNodes == add || (Graph == null)) return;

      _addedToNodes = add;
      // Both static lists are shared by every link and are emptied when these scopes end,
      // including on the early returns below.
      using (new ClearOnDispose<GraphNode>(_tileSrcCache))
      using (new ClearOnDispose<GraphNode>(_tileDstCache)) {
        using (new UnityProfilerScope("SetToTiles Get")) {
          if (LinksSpecificTiles) {
            _tileSrcCache.Add(_sourceNode);
            _tileDstCache.Add(_targetNode);
          } else {
            // If either end finds no nodes, no pair is linked.
            if (!Graph.GetNodesAt(SourcePos, Graph.LinkSnapHeight, _tileSrcCache)) return;
            if (!Graph.GetNodesAt(TargetPos, Graph.LinkSnapHeight, _tileDstCache)) return;
          }
        }

        using (new UnityProfilerScope("SetToTiles Set")) {
          // Every source node links to every destination node; a pair that is one node is skipped
          // with a warning.
          foreach (var srcNode in _tileSrcCache) {
            foreach (var dstNode in _tileDstCache) {
              if (ReferenceEquals(srcNode, dstNode)) {
                Debug.LogWarning($"Tile link from object {NavLink?.GetHolder()?.name} is trying to " +
                                 $"link a tile to itself, this is illegal",
                    NavLink?.GetHolder());
                continue;
              }

              srcNode.SetLinkTarget(this, dstNode, add);
              if (Bidirectional) {
                // A bidirectional link also registers the reverse direction on the destination
                // node.
                dstNode.SetLinkTarget(this, srcNode, add);
              }
            }
          }
        }
      }
    }

    static readonly List<GraphNode> _tileSrcCache = new();
    static readonly List<GraphNode> _tileDstCache = new();
  }
}
