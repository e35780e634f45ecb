/*
 * An obstacle at a position that overrides the areas of nearby graph nodes. Apply looks at every
 * agent walkability entry sharing area bits with the obstacle and, for each, sends a box widened
 * by both the obstacle's and the agent's radius and height to SetNodeOverrideAreas. Enabling
 * passes an override of None; disabling passes null.
 */
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled {
  public class NodeObstacle {
    public Vector3 Pos { get; protected set; }
    public NodeAreas Areas { get; protected set; }
    public NavSettings NavSettings { get; protected set; }

    public NodeObstacle(NodeAreas areas, NavSettings settings) {
      Areas = areas;
      NavSettings = settings;
    }

    public void SetPosition(Vector3 pos) {
      Pos = pos;
    }

    public void Apply(NodeGraph graph, bool enable, bool updateVersion = true) {
      NodeAreas? obstacleAreasMask = enable ? NodeAreas.None : (NodeAreas?) null;
      // Despite the name, this is the smaller horizontal node size; half of it is the step that
      // CeilToMultiple rounds radii to, and a tenth is shaved off.
      float minNodeHalfSize = Mathf.Min(graph.NodeSize.x, graph.NodeSize.z);
      // Example: NodeSize x 1, z 2 gives a minimum of 1, a step of 0.5 and a shave of 0.1.
      float halfSizeToCeil = minNodeHalfSize / 2;
      foreach (var walkability in graph.NavMeshMap.AgentWalkability) {
        var affectedAreas = new NodeAreas {AreaMask = Areas.AreaMask & walkability.WalkableNavArea.GetBitMask()};
        // Agents sharing no area bits with the obstacle are left untouched.
        if (affectedAreas.AreaMask == 0) continue;

        var boxCenter = Pos;
        // The box is lowered by the agent's height while its height adds both heights, so it
        // reaches below the obstacle by one agent height.
        boxCenter += Vector3.down * walkability.AgentNavSettings.AgentHeight;
        float boxHeight = NavSettings.AgentHeight + walkability.AgentNavSettings.AgentHeight;
        float boxHalfSize = NavSettings.AgentRadius.CeilToMultiple(halfSizeToCeil)
                          + walkability.AgentNavSettings.AgentRadius.CeilToMultiple(halfSizeToCeil)
                          // we shave a bit from the box size to avoid triggering two overlapping obstacles
                          // when there's no need to
                          - minNodeHalfSize / 10;
        graph.SetNodeOverrideAreas(boxCenter, boxHalfSize, boxHeight, affectedAreas, obstacleAreasMask, this, updateVersion);
      }
    }
  }
}
