/*
 * Pathfinding over graph nodes. NodePathSourceData bundles a search's origin, areas, ignored
 * obstacle, distance limit, cost functions and graph version, and compares by value.
 * NodePath.SetSourceData clears the pathfinder only when that bundle differs, so repeated queries
 * can reuse earlier search state. NodePath plugs neighbour, cost and straight-line heuristic
 * callbacks into the Pathfinder base and exposes Dijkstra flood, A* and backtrace calls that all
 * start at SourceData.Origin.
 */
using System.Collections.Generic;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled {
  public class NodePathSourceData {
    public GraphNode Origin;
    public NodeAreas Areas;
    public NodeObstacle ObstacleToIgnore;
    public float MaxDistance = Mathf.Infinity;
    /// <summary>
    /// Taken from the graph in Set; a later Version change makes otherwise equal source data
    /// unequal, forcing a fresh search.
    /// </summary>
    public ulong GraphVersion;
    public INavCostFactorFuncs NavCostFactorFuncs;

    public NodeGraph Graph => Origin?.Graph;
    public bool IsEmpty => Origin == null;

    public void Set(
        NodeGraph graph,
        Vector3 src,
        NodeAreas areas,
        NodeObstacle obstacleToIgnore,
        float maxDistance,
        INavCostFactorFuncs navCosts) {
      var node = graph.GetNode(src, areas, obstacleToIgnore);
      Set(node, areas, obstacleToIgnore, maxDistance, navCosts);
    }

    public void Set(
        GraphNode origin,
        NodeAreas areas,
        NodeObstacle obstacleToIgnore,
        float maxDistance,
        INavCostFactorFuncs navCosts) {
      Origin = origin;
      Areas = areas;
      ObstacleToIgnore = obstacleToIgnore;
      MaxDistance = maxDistance;
      NavCostFactorFuncs = navCosts;
      // A null origin has no graph, so the version is 0.
      GraphVersion = Graph?.Version ?? 0;
    }

    public void Clear() {
      Origin = null;
    }

    public override bool Equals(object other) {
      return Equals(other as NodePathSourceData);
    }

    bool Equals(NodePathSourceData other) {
      if (other == null) return false;
      // The exact check comes first so two infinite limits match.
      return Equals(Origin, other.Origin)
        && Areas.Equals(other.Areas)
        && Equals(ObstacleToIgnore, other.ObstacleToIgnore)
        && (MaxDistance == other.MaxDistance || Utl.Equals(MaxDistance, other.MaxDistance, 0.01f))
        && Equals(NavCostFactorFuncs, other.NavCostFactorFuncs)
        && GraphVersion.Equals(other.GraphVersion);
    }

    public override int GetHashCode() {
      unchecked {
        int hashCode = Origin != null ? Origin.GetHashCode() : 0;
        hashCode = (hashCode * 397) ^ Areas.GetHashCode();
        hashCode = (hashCode * 397) ^ (ObstacleToIgnore != null ? ObstacleToIgnore.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ MaxDistance.GetHashCode();
        // Null cost functions leave the hash as is instead of mixing in 0.
        if (NavCostFactorFuncs != null) {
          hashCode = (hashCode * 397) ^ NavCostFactorFuncs.GetHashCode();
        }
        hashCode = (hashCode * 397) ^ GraphVersion.GetHashCode();
        return hashCode;
      }
    }
  }

  public class NodePath : Pathfinder<GraphNode> {
    public NodePathSourceData SourceData { get; protected set; }
    public int RefCount;

    public NodePath() {
      SetCallbacks(GetNeighbours, GetDistance, GetEuclideanDistance);
    }

    public override void Clear() {
      base.Clear();
      SourceData = null;
    }

    float GetNodeDistance(GraphNode tile1, GraphNode tile2) {
      return tile1.GetDistance(
          tile2, SourceData.Areas, GraphNode.AreasType.Effective, SourceData.ObstacleToIgnore);
    }

    /// <summary>
    /// A blocked (infinite) step is returned before scaling. Otherwise the step is scaled by the
    /// cost factor, e.g. distance 2 with factor 1.5 costs 3; a negative, NaN or infinite result is
    /// logged and replaced by 1. NavCostFactorFuncs must be non-null here.
    /// </summary>
    float GetDistance(GraphNode tile1, GraphNode tile2) {
      float distance = GetNodeDistance(tile1, tile2);
      if (float.IsPositiveInfinity(distance)) return distance;

      float costFactor = SourceData.NavCostFactorFuncs.CostFactorFunc(
          tile1.Center, tile2.Center, new NavAreas(SourceData.Areas.AreaMask));
      var cost = distance * costFactor;
      if (cost < 0 || float.IsNaN(cost) || float.IsInfinity(cost)) {
        Debug.LogError($"The cost between nodes {tile1} and {tile2} is illegal: {cost}. Clamping it to 1");
        cost = 1;
      }
      return cost;
    }

    /// <summary>
    /// Straight-line heuristic between centers; it ignores areas and cost factors.
    /// </summary>
    float GetEuclideanDistance(GraphNode tile1, GraphNode tile2) {
      return (tile2.Center - tile1.Center).magnitude;
    }

    /// <summary>
    /// A neighbour counts only if the link's areas and the neighbour's effective areas, with the
    /// ignored obstacle left out, both intersect the search areas.
    /// </summary>
    IEnumerable<GraphNode> GetNeighbours(GraphNode node) {
      foreach (var neighbour in node.Links) {
        if (SourceData.Areas.Intersects(neighbour.Link.Areas)
            && SourceData.Areas.Intersects(neighbour.Node.GetAreas(
                GraphNode.AreasType.Effective,
                SourceData.ObstacleToIgnore)))
        {
          yield return neighbour.Node;
        }
      }
    }

    bool FloodCondition(GraphNode origin, GraphNode pos, float distanceToOrigin) {
      return distanceToOrigin <= SourceData.MaxDistance;
    }

    /// <summary>
    /// A null current SourceData never equals, so the first call always clears and stores.
    /// </summary>
    public void SetSourceData(NodePathSourceData sourceData) {
      if (!sourceData.Equals(SourceData)) {
        base.Clear();
        SourceData = sourceData;
      }
    }

    /// <summary>
    /// SetSourceData must run first; an empty goal list returns false with an empty path.
    /// </summary>
    public bool FindFloodPath(
        List<GraphNode> goals,
        List<PathElement> outPath) {
      outPath.Clear();
      if (goals.Count == 0) return false;

      var target = FloodDijkstra_ToGoal(SourceData.Origin, goals, FloodCondition);

      // Backtracking gets the unscaled node distance, not the cost-factored one.
      return target != null && BacktracePath(SourceData.Origin, target, outPath, GetNodeDistance, true);
    }

    public bool FindAStarPath(
        GraphNode target,
        List<GraphNode> goals,
        List<PathElement> outPath) {
      outPath.Clear();
      if ((target == null) || (goals.Count == 0)) return false;

      // FloodCondition stops the search from going past MaxDistance from the origin.
      var finish = FindPath_AStar(SourceData.Origin, target, goals, FloodCondition);

      return finish != null && BacktracePath(SourceData.Origin, finish, outPath, GetNodeDistance, false);
    }

    public void FloodWhileConditionIsMet(FloodConditionCallback floodCondition) {
      FloodDijkstra_WhileConditionIsMet(SourceData.Origin, floodCondition);
    }

    public bool BacktracePath(GraphNode endNode, List<PathElement> outPath, bool dijkstra) {
      return BacktracePath(SourceData.Origin, endNode, outPath, GetNodeDistance, dijkstra);
    }
  }
}
