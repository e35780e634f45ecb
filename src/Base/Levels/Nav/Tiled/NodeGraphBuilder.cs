/*
 * Base for builders that turn a nav-mesh map into a node graph for a set of nav areas. Init
 * creates the path processors listed in the def, and SetMap stores the map and resolves the def's
 * area names into NavAreas, so both must run before the helpers that read them. Derived builders
 * supply the graph, the bounds and Build, an enumerator that yields NextUpdate and can take a time
 * slice. GetAffectedBounds widens a changed region by the largest matching agent, and
 * RecordSceneData snapshots the builder into the scene-data type named by the def.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled {
  public abstract class NodeGraphBuilder : Defineable {
    public BaseDef BaseDef { get; set; }
    public NodeGraphBuilderDef NodeGraphBuilderDef => this.Def<NodeGraphBuilderDef>();

    public abstract NodeGraph NodeGraph { get; }
    public NavAreas NavAreas { get; protected set; }
    public List<NodePathProcessor> PathProcessors { get; protected set; }
    public NavMeshMap NavMeshMap { get; protected set; }
    public Directions Directions => NodeGraph.Directions;
    public INavMesh INavMesh => NavMeshMap.INavMesh;

    public abstract void SetBounds(AABB aabb);

    public virtual void Init(BaseDef def, DefRepository repo) {
      BaseDef = def;
      this.PathProcessors = this.NodeGraphBuilderDef.PathProcessors
        .Select(procDef => repo.Instantiate<NodePathProcessor>(procDef))
        .ToList();
    }

    public virtual void SetMap(NavMeshMap map) {
      NavMeshMap = map;
      NavAreas = INavMesh.GetNavAreas(NodeGraphBuilderDef.NavAreaNames);
    }

    public bool ContainsNavAreas(NavAreas navAreas) {
      return NavAreas.Contains(navAreas);
    }

    public abstract IEnumerator<NextUpdate> Build(
        Transform root,
        AABB aabb,
        List<NavMeshSceneDataSource> inputSceneData,
        List<NavMeshSceneData> outputSceneData,
        float timeSlice = float.PositiveInfinity);

    /// <summary>
    /// Only agent walkability entries whose walkable area intersects this builder's areas count; if
    /// none match, both outputs stay 0 and bounds are not widened.
    /// </summary>
    protected void GetMaxAgentSize(out float maxRadius, out float maxHeight) {
      maxRadius = maxHeight = 0;
      foreach (var data in NavMeshMap.AgentWalkability) {
        if (data.WalkableNavArea.Intersects(NavAreas)) {
          maxRadius = Mathf.Max(maxRadius, data.AgentNavSettings.AgentRadius);
          maxHeight = Mathf.Max(maxHeight, data.AgentNavSettings.AgentHeight);
        }
      }
    }

    /// <summary>
    /// Example: changed Min (0,0,0), Max (10,2,10), with max radius 0.5 and height 2, gives Min
    /// (-0.5,-2,-0.5), Max (10.5,2,10.5); height only lowers the bottom.
    /// </summary>
    protected AABB GetAffectedBounds(AABB changed) {
      AABB aabb = changed;
      GetMaxAgentSize(out float maxRadius, out float maxHeight);
      aabb.Min -= new Vector3(maxRadius, maxHeight, maxRadius);
      aabb.Max += new Vector3(maxRadius, 0, maxRadius);
      return aabb;
    }

    /// <summary>
    /// Clearing means re-running SetMap on the current map, which re-resolves NavAreas and runs any
    /// derived SetMap reset; with no map yet it does nothing.
    /// </summary>
    public void Clear() {
      if (NavMeshMap == null) return;
      SetMap(NavMeshMap);
    }

    public virtual void RecordSceneData(
        List<NavMeshSceneData> outputSceneData,
        Vector3 position,
        Quaternion rotation,
        AABB aabb) {
      var recordedDataType = NodeGraphBuilderDef.GetExpectedSceneDataType();
      if (recordedDataType == null) {
        // assuming no expected data means there's nothing to record
        return;
      }
      // The cast throws unless the def's type derives from NodeGraphBuilderSceneData, and
      // CreateInstance needs a parameterless constructor.
      var recordedData = (NodeGraphBuilderSceneData) System.Activator.CreateInstance(recordedDataType);
      recordedData.RecordFromBuilder(this, position, rotation, aabb);
      outputSceneData.Add(recordedData);
    }
  }
}
