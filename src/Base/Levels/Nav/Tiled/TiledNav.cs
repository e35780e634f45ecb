/*
 * Implements a navigation mesh on top of one or more node graphs, each built by a NodeGraphBuilder
 * instantiated from the def. Each query (area lookup, raycast, path, walkability) picks the first
 * builder whose areas contain the requested NavAreas and delegates to that builder's NodeGraph.
 * UpdateNavMesh starts the BuildNav coroutine, and CalculatePath throws while that build runs.
 * Links from CreateNavLink are kept in a set: they are attached to the graphs when a build
 * finishes and detached by SetBounds. Path requests reuse cached, reference-counted NodePath
 * search states, which are recycled through a pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Levels.Nav.Unity;
using Base.Utils;
using Base.Utils.Dbg;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityTools.Utils;
using Debug = UnityEngine.Debug;
using DbgContext = Base.Utils.Dbg.DbgContext;
using Vector3 = UnityEngine.Vector3;

namespace Base.Levels.Nav.Tiled
{
    /// <summary>
    /// Unity runs this component's callbacks before those of components with a higher execution
    /// order.
    /// </summary>
    [DefaultExecutionOrder(-55)]
    public class TiledNav : DefineableBehavior, INavMesh
    {
        private const int BUILD_MS_PER_FRAME = 1000;

        /// <summary>
        /// Created on first access through NodeBuilders, then kept for the component's lifetime.
        /// </summary>
        private List<NodeGraphBuilder> _nodeBuilders;
        /// <summary>
        /// True between InitExternalLinks and UninitExternalLinks; while set, CreateNavLink and
        /// RemoveNavLink also change the graphs immediately instead of waiting for the next build.
        /// </summary>
        private bool _externalLinksAdded;
        /// <summary>
        /// Filled on the first GetNavAreas call; maps each area name to its bit index.
        /// </summary>
        private Dictionary<string, int> _navAreaIds;
        
        /// <summary>
        /// Holds every link made by CreateNavLink, whether or not it is currently attached to a
        /// graph.
        /// </summary>
        private HashSet<TiledNavLink> _externalLinks = new HashSet<TiledNavLink>();
        /// <summary>
        /// Cache per settings name, including null results, so a name with no settings is looked up
        /// only once.
        /// </summary>
        private Dictionary<string, TiledNavSettings> _navSettings = new Dictionary<string, TiledNavSettings>();

        /// <summary>
        /// Cache size above which unused NodePaths are evicted; it also sets the debug color count
        /// and the capacity of the scratch lists.
        /// </summary>
        private const int MaxUsedNodePaths = 32;
        /// <summary>
        /// Keyed by the full request source data, so requests with the same start, areas, obstacle
        /// and cost settings share one search state.
        /// </summary>
        private Dictionary<NodePathSourceData, NodePath> _nodePaths = new Dictionary<NodePathSourceData, NodePath>();
        /// <summary>
        /// Cleared NodePaths kept for reuse after eviction.
        /// </summary>
        private List<NodePath> _nodePathPool = new List<NodePath>();
        /// <summary>
        /// Scratch lists shared by every CalculatePath call and cleared before it returns.
        /// </summary>
        private List<GraphNode> _goalNodes = new List<GraphNode>(MaxUsedNodePaths);
        private List<Pathfinder<GraphNode>.PathElement> _pathNodes = new List<Pathfinder<GraphNode>.PathElement>(MaxUsedNodePaths * 2);
    
        /// <summary>
        /// The scheduler updateable running BuildNav; a non-null value is what IsUpdatingNavMesh
        /// reports as a build in progress.
        /// </summary>
        private IUpdateable _buildNavCrt;

        /// <summary>
        /// When above zero, BuildNav waits this many seconds before it starts building.
        /// </summary>
        [ConsoleVariable(Alias = "map_rebuild_delay")]
        public static float TiledNav_DebugDelay { get; set; } = 0f;

        public TiledNavDef TiledNavDef => this.Def<TiledNavDef>();
        /// <summary>
        /// Passed to each graph's DebugDraw in OnDrawGizmos.
        /// </summary>
        public Color[] DebugAreaColors;

        /// <summary>
        /// Static, so every instance shares it; only the first Initialize call creates it.
        /// </summary>
        public static TiledNavDbgContext DbgContext;

        public NavMeshMap NavMeshMap { get; protected set; }
        public DefRepository Repo { get; protected set; }
        /// <summary>
        /// Returns null until Initialize has set Repo; after that the list is built once, in def
        /// order.
        /// </summary>
        public List<NodeGraphBuilder> NodeBuilders
        {
            get
            {
                // A null returned by Instantiate is kept in the list as it is, because of the
                // null-conditional SetMap.
                if (Repo != null && _nodeBuilders == null)            
                    _nodeBuilders = TiledNavDef.NodeGraphBuilderDefs.Select(builderDef =>
                    {
                        NodeGraphBuilder builder = Repo.Instantiate<NodeGraphBuilder>(builderDef);
                        builder?.SetMap(NavMeshMap);
                        return builder;
                    }).ToList();
                return _nodeBuilders;
            } 
        }

        /// <summary>
        /// Returns the first builder in def order that contains all of the given areas, or null if
        /// none does.
        /// </summary>
        public NodeGraphBuilder GetNodeBuilder(NavAreas areas)
        {
            foreach (NodeGraphBuilder builder in NodeBuilders)
            {
                if (builder.ContainsNavAreas(areas))
                    return builder;
            }

            return null;
        }

        public Timing Timing { get; private set; }

        /// <summary>
        /// Spreads hue evenly over 32 entries and alternates brightness so neighbouring indices
        /// differ, e.g. i=0 gives hue 0 and value 0.5, and i=1 gives hue 1/31 and value 1.
        /// </summary>
        private void GenerateDebugAreaColors()
        {
            // Skips regeneration when the array already has the expected size.
            if (DebugAreaColors != null && DebugAreaColors.Length == MaxUsedNodePaths)
                return;

            DebugAreaColors = new Color[MaxUsedNodePaths];

            for (int i = 0; i < DebugAreaColors.Length; i++)
            {
                DebugAreaColors[i] = Color.HSVToRGB(
                    (i / (float) (DebugAreaColors.Length - 1)), 
                    1f,
                    0.5f + 0.5f * (i % 2));
            }
        }
        
        private DebugNavigationPreferencesDef m_debugDef = null;
        private const string DEBUG_DEF_PATH = "Editor/NavigationDebug/DebugNavigationPreferencesDef";
        /// <summary>
        /// Loads the asset once, but uses Unity's overloaded null comparison, so a destroyed asset
        /// is loaded again.
        /// </summary>
        private DebugNavigationPreferencesDef _debugDef
        {
            get
            {
                return !(m_debugDef == null)
                    ? m_debugDef
                    : m_debugDef = Resources.Load<DebugNavigationPreferencesDef>(DEBUG_DEF_PATH);
            }
            
        }


        public void DrawSceneDebug(DbgContext debuggerEntry)
        {
        }

        /// <summary>
        /// Area mask passed to graph debug data generation; it starts at 0.
        /// </summary>
        private int _mask;
        private int _selectedPreset;

        private void DebugInspectorOverride__(DbgContext ctx)
        {
        }

        /// <summary>
        /// Runs when the debug context toggles drawing; rebuilds each graph's debug data from the
        /// current mask, depth test flag and the height range in _prefs.
        /// </summary>
        private void GenerateDebugData()
        {
            if (NodeBuilders != null)
            {
                foreach (NodeGraphBuilder builder in NodeBuilders)
                {
                    NodeGraph graph = builder.NodeGraph;

                    if (graph == null)
                        continue;

                    graph.GenerateDebugData(new NodeAreas((uint)_mask), _depthTest, _prefs.Min, _prefs.Max);
                }
            }
        }

        /// <summary>
        /// Draws only while the tile graph debug flag is on, and only after the def and builders
        /// are available.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (!TileGraph.CtxTileGraph.Draw)
                return;

            if (TiledNavDef == null 
                || TiledNavDef.NodeGraphBuilderDefs == null 
                || NodeBuilders == null)
                return;

            foreach (NodeGraphBuilder builder in NodeBuilders)
            {
                NodeGraph graph = builder.NodeGraph;

                if (graph == null)
                    continue;

                // Draws every area with the shared color table.
                graph.DebugDraw(DebugAreaColors, NodeAreas.All);
            }
        }

        /// <summary>
        /// Debug context that runs OnEnableCallback after the base class has handled a draw toggle.
        /// </summary>
        public class TiledNavDbgContext : Base.Utils.Dbg.DbgContext
        {
            public Action OnEnableCallback;

            public TiledNavDbgContext(
                Base.Utils.Dbg.DbgContext parent,
                string name,
                DbgContextDelegate contextInspectorOverride,
                DbgContextDelegate sceneDraw,
                DbgContextOption option = DbgContextOption.AutoRelease,
                Base.Utils.Dbg.DebugDraw debugDraw = null)
                : base(parent, name, contextInspectorOverride, sceneDraw, option, debugDraw)
            {
            }

            /// <summary>
            /// The base toggle runs first, so the callback sees the updated draw state.
            /// </summary>
            public override void OnToggleDraw()
            {
                base.OnToggleDraw();
                OnEnableCallback?.Invoke();
            }
        }

        private class Prefs
        {
            public Vector2 Range = new Vector2(-1.0f, 10.0f);
            /// <summary>
            /// Min and Max are the height range handed to GenerateDebugData.
            /// </summary>
            public float Min = -1.0f;
            public float Max = 10.0f;
        }

        private bool _depthTest = true;
        private Prefs _prefs = new Prefs();

        /// <summary>
        /// Resolves the repository, map and timing source. NodeBuilders stays null until Repo is
        /// set here, so builders cannot be created earlier.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            Repo = GameUtl.GameComponent<DefRepository>();
            NavMeshMap = GetComponent<NavMeshMap>();
            Timing = GetComponent<TimeSource>().Timing;
            
            if (DbgContext == null)
            {
                DbgContext = new TiledNavDbgContext(
                    NodeGraph.CtxNodeGraph, 
                    "Navigation Debug", 
                    DebugInspectorOverride__, 
                    DrawSceneDebug, 
                    DbgContextOption.AutoRelease,
                    null)
                {
                    OnEnableCallback = GenerateDebugData
                };
            }
        }

        /// <summary>
        /// Releases the static debug context created in Initialize.
        /// </summary>
        public override void Done()
        {
            base.Done();
            
            DbgContext.Release();
        }

        /// <summary>
        /// Wraps the Unity nav mesh settings of the same name in a TiledNavSettings; a missing name
        /// is cached as null.
        /// </summary>
        public NavSettings GetNavSettings(string name)
        {
            if (!_navSettings.TryGetValue(name, out TiledNavSettings settings))
            {
                settings = UnityNavMesh.GetNavSettingsStatic(name) != null
                    ? new TiledNavSettings(UnityNavMesh.GetNavSettingsStatic(name))
                    : null;
                _navSettings.Add(name, settings);
            }

            return settings;
        }

        /// <summary>
        /// Reads the minimum position step of the graph that owns the given areas.
        /// </summary>
        public Vector3 MinPositionDelta(NavAreas areas)
        {
            var nodeGraphBuilder = GetNodeBuilder(areas);
            return nodeGraphBuilder.NodeGraph.MinPositionDelta;
        }

        /// <summary>
        /// The obstacle is created for all node areas, not for a subset.
        /// </summary>
        public NavObstacle CreateNavObstacle(GameObject holder, NavSettings settings)
        {
            return new TiledNavObstacle(holder, settings, this, NodeAreas.All);
        }

        /// <summary>
        /// Creates a link and records it. It joins a graph now only if external links are already
        /// attached; otherwise InitExternalLinks attaches it after the next build.
        /// </summary>
        public NavLink CreateNavLink(GameObject holder, Vector3 start, Vector3 end, bool bidirectional, float width, float cost, NavAreas areas, NavSettings settings)
        {
            // A non-positive cost becomes 1 only when the link has length, e.g. cost -2 from
            // (0,0,0) to (1,0,0) becomes 1, while a zero-length link keeps its cost.
            if (cost <= 0)
            {
                var linkSpan = end - start;
                if (linkSpan.sqrMagnitude > 0)
                {
                    Debug.LogWarning("TiledNav: there is a link with cost 0: " + holder + ". Clamping to 1", holder);
                    cost = 1;                    
                }
            }

            // Copies the NavAreas bit mask into the node-level area type.
            var nodeAreas = new NodeAreas {AreaMask = areas.GetBitMask()};
            var nodeLink = new NodeLink(start, end, nodeAreas)
            {
                Bidirectional = bidirectional,
                CostFactor = cost
            };

            var link = new TiledNavLink(holder, nodeLink);
            _externalLinks.Add(link);

            if (_externalLinksAdded)
            {
                var nodeGraphBuilder = GetNodeBuilder(areas);
                nodeGraphBuilder.NodeGraph.AddLink(link.NodeLink);
            }
            
            return link;
        }
        
        /// <summary>
        /// The cast expects a link made by CreateNavLink. Its areas pick the graph it is detached
        /// from.
        /// </summary>
        public void RemoveNavLink(NavLink link)
        {
            var tiledNavLink = (TiledNavLink) link;
            _externalLinks.Remove(tiledNavLink);
            if (_externalLinksAdded)
            {
                var nodeGraphBuilder = GetNodeBuilder(tiledNavLink.GetValidAreas());
                nodeGraphBuilder.NodeGraph.RemoveLink(tiledNavLink.NodeLink);
            }
        }

        /// <summary>
        /// Area ids are assigned in order across all builder defs, e.g. defs [A: Walk, Swim] and
        /// [B: Fly] give Walk=0, Swim=1 and Fly=2, so GetNavAreas("Walk","Fly") yields mask 5.
        /// </summary>
        public NavAreas GetNavAreas(params string[] areaNames)
        {
            if (_navAreaIds == null)
            {
                var id = 0;
                // ToDictionary throws if the same area name appears twice across the defs.
                _navAreaIds = TiledNavDef.NodeGraphBuilderDefs.SelectMany((NodeGraphBuilderDef def) => {return def.NavAreaNames; }).ToDictionary(n => n, n =>
                    id++);
            }

            var result = new NavAreas(0);
            foreach (var areaName in areaNames)
            {
                // Unknown names are logged and left out of the mask instead of failing the call.
                if (!_navAreaIds.TryGetValue(areaName, out var areaId))
                {
                    Diag.LogError("TiledNav.GetNavAreas(): invalid nav area name " + areaName);
                    continue;
                }

                result.AreaMask |= (uint) (1 << areaId);
            }
                
            return result;
        }
        
        /// <summary>
        /// Finds the node near pos and returns the part of its areas that is also in validAreas, or
        /// empty if there is no builder, graph or node.
        /// </summary>
        public NavAreas GetNavMeshAreaAt(Vector3 pos, NavAreas validAreas, float maxDist = 0.25f, bool ignoreObstacles = false)
        {
            var areas = new NodeAreas { AreaMask = validAreas.GetBitMask() };
            // Surface areas ignore obstacles; Effective areas include them.
            GraphNode.AreasType graphAreasType = ignoreObstacles ? GraphNode.AreasType.Surface : GraphNode.AreasType.Effective;

            var node = GetNodeBuilder(validAreas)?.NodeGraph?.GetNode(pos, areas, null, maxDist, graphAreasType);
            uint resultMask = 0;
            if (node != null)
                resultMask = node.GetAreas(graphAreasType).AreaMask & validAreas.GetBitMask();
            return new NavAreas(resultMask);
        }
        
        /// <summary>
        /// True when at least one valid area lies under pos within maxDist.
        /// </summary>
        public bool ValidPosition(Vector3 pos, NavAreas validAreas, float maxDist = 0.25f, bool ignoreObstacles = false)
        {
            return !GetNavMeshAreaAt(pos, validAreas, maxDist, ignoreObstacles).Empty;
        }
        
        public bool Raycast(Vector3 from, Vector3 to, NavAreas validAreas, bool ignoreNavObstacles)
        {
            return Raycast(from, to, validAreas, out var pos, out var normal, out var distance, ignoreNavObstacles);
        }

        /// <summary>
        /// Clips the segment to the map bounds before casting against the graph chosen by
        /// validAreas.
        /// </summary>
        public bool Raycast(Vector3 from, Vector3 to, NavAreas validAreas, out Vector3 pos, out Vector3 normal, out float distance, bool ignoreNavObstacles)
        {
            var nodeGraph = GetNodeBuilder(validAreas)?.NodeGraph;
            var bounds = NavMeshMap.BoundsBox;
            bounds.IntersectLine(from, to, out var tMin, out var tMax);
            
            // If the segment misses the bounds, starts outside them (tMin > 0), or no graph
            // matches, a hit is reported at from with distance 0.
            if (tMin > tMax || tMin > 0 || nodeGraph == null)
            {
                pos = from;
                var delta = to - from;
                normal = delta.normalized;
                distance = 0f;
                return true;
            }

            // Shortens the segment to where it leaves the bounds, e.g. tMax 0.6 moves to 60% of
            // the way from from.
            if (tMax < 1f)
                to = from + tMax * (to - from);
            
            var areas = new NodeAreas { AreaMask = validAreas.GetBitMask() };
            var graphAreasType = ignoreNavObstacles ? GraphNode.AreasType.Surface : GraphNode.AreasType.Effective;
            // Casts with a radius of half the node height, and checks obstacles only when they are
            // not ignored.
            return nodeGraph.Raycast(from, to, areas, null, nodeGraph.NodeSize.y / 2, !ignoreNavObstacles, out pos, out normal, out distance, graphAreasType);
        }

        /// <summary>
        /// Turns pathfinder nodes into corner points. Where two consecutive nodes have no direct
        /// link, it raycasts between their centres and adds a corner for each tile crossed, so the
        /// path follows the tiles in between.
        /// </summary>
        private List<NavMeshPathNode> ExtractPathCorners(NodeGraph graph, List<Pathfinder<GraphNode>.PathElement> pathTiles, NodeAreas areas, NodeObstacle obstacleToIgnore)
        {
            var corners = new List<NavMeshPathNode>();
            // A default element has a null Node, so the first iteration looks up no link and adds
            // no corners.
            var prevNode = new Pathfinder<GraphNode>.PathElement();
            // Only walkable areas are used for the in-between raycast.
            var walkableAreas = new NodeAreas(areas.AreaMask & NavMeshMap.GetWalkableNavAreas().GetBitMask());
            
            for (var i = 0; i < pathTiles.Count; ++i)
            {
                var node = pathTiles[i];
                var link = prevNode.Node?.GetLink(node.Node, areas, GraphNode.AreasType.Effective, obstacleToIgnore);
                if (prevNode.Node != null && link == null)
                {
                    var lineDist = (node.Node.Center - prevNode.Node.Center).magnitude;
                    Func<GraphNode, Vector3, Vector3, bool> visitedCallback = (GraphNode visitedTile, Vector3 enterPos, Vector3 exitPos) => {
                        // The two end tiles are skipped here because their centres are added as
                        // regular corners.
                        if (visitedTile == prevNode.Node || visitedTile == node.Node)
                            return true;

                        var pos = (enterPos + exitPos) / 2f;
                        pos.y = visitedTile.GetSurfaceY(pos.x, pos.z);
                       
                        // Interpolates the cumulative distance by fraction along the line, e.g.
                        // prev 2, next 6, line length 4 and point 1 from prev gives d 0.25 and
                        // distance 3.
                        var d = lineDist > 0.00001f ? (pos - prevNode.Node.Center).magnitude / lineDist : 0.0f;
                        var cumulated = Mathf.Lerp(prevNode.CumulativeDistance, node.CumulativeDistance, d);

                        corners.Add(new NavMeshPathNode
                        {
                            Position = pos,
                            CumulativeDistance = cumulated
                        });
                        
                        return true;
                    };
                
                    graph.Raycast(prevNode.Node.Center, node.Node.Center, walkableAreas, obstacleToIgnore, 0.00001f, false, out _, out _, out _, GraphNode.AreasType.Effective, visitedCallback);
                }
                // A link exists only when there is a previous node, so at least one corner has
                // already been added; the previous corner carries the link's NavLink.
                if (link != null)
                    corners.Last().NavLink = link.NavLink;
                
                var point = new NavMeshPathNode
                {
                    Position = node.Node.Center,
                    CumulativeDistance = node.CumulativeDistance
                };
                corners.Add(point);

                prevNode = node;
            }

            return corners;
        }
        
        /// <summary>
        /// Collects nodes in a box around the destination. The horizontal half-size is at least 10%
        /// of the smaller horizontal node size, and the vertical half-size is at least half the
        /// node height.
        /// </summary>
        private void FillDestinationsList(NodeGraph graph, List<GraphNode> goals, NavMeshPathRequest request, float destinationRadius)
        {
            var halfXZ = Mathf.Max(Mathf.Min(graph.NodeSize.x, graph.NodeSize.z) * 0.1f, destinationRadius);
            var halfY = Mathf.Max(graph.NodeSize.y * 0.5f, destinationRadius);

            // The query starts halfY below Dst with height 2*halfY, so the box is centred on Dst
            // vertically, e.g. node height 2 and radius 0 spans Dst.y-1 to Dst.y+1.
            foreach (var goal in graph.GetNodes(request.Dst + Vector3.down * halfY, halfXZ, halfY * 2))
                if (request.PositionsInRadiusFilter == null || request.PositionsInRadiusFilter(goal.Center))
                    goals.Add(goal);
        }

        /// <summary>
        /// Returns a cached or recycled NodePath with its RefCount raised; each caller must pair it
        /// with ReleaseNodePath. An empty source gives null.
        /// </summary>
        private NodePath GetNodePath(NodePathSourceData sourceData)
        {
            if (sourceData.IsEmpty)
                return null;
            
            if (!_nodePaths.TryGetValue(sourceData, out var nodePath))
            {
                // Eviction runs before the new entry is added, so the cache can reach 33 entries
                // after this step.
                ClearUnusedNodePaths();

                nodePath = _nodePathPool.LastOrDefault();
                if (nodePath != null)
                    _nodePathPool.RemoveLast();
                else
                    nodePath = new NodePath();

                nodePath.SetSourceData(sourceData);
                _nodePaths.Add(sourceData, nodePath);
            }

            ++nodePath.RefCount;

            return nodePath;
        }

        /// <summary>
        /// Moves NodePaths with RefCount 0 into the pool, clearing each, until no more than 32
        /// remain.
        /// </summary>
        private void ClearUnusedNodePaths()
        {
            while (_nodePaths.Count > MaxUsedNodePaths)
            {
                var unusedNodePath = _nodePaths.Values.First(n => n.RefCount == 0);
                if (unusedNodePath == null)
                    return;

                _nodePaths.Remove(unusedNodePath.SourceData);
                unusedNodePath.Clear();
                _nodePathPool.Add(unusedNodePath);                
            }
        }

        /// <summary>
        /// Drops every cache entry without clearing it or returning it to the pool.
        /// </summary>
        public void ForceClearUnusedNodePaths()
        {
            _nodePaths.Clear();
        }

        private void ReleaseNodePath(NodePath nodePath)
        {
            --nodePath.RefCount;
        }
        
        /// <summary>
        /// Resolves a path or flood request against the graph for its areas and writes the results
        /// into the request. The Status starts as Invalid and becomes Complete only when a search
        /// succeeds.
        /// </summary>
        public void CalculatePath(NavMeshPathRequest request)
        {
            if (IsUpdatingNavMesh())
                throw new InvalidOperationException("Map is updating, cannot calculate path!");
			
            var nodeGraphBuilder = GetNodeBuilder(request.NavAreas);
            if (nodeGraphBuilder == null)
                throw new InvalidOperationException("Trying to calculate path for nav areas that are not contained within any of the node graphs.");

            var graph = nodeGraphBuilder.NodeGraph;
            var areas = new NodeAreas(request.NavAreas.GetBitMask());
            var tiledNavObstacle = request.Obstacle as TiledNavObstacle;
            // The cost limit is MaxPathLength scaled by the largest cost factor for the requested
            // areas.
            var navCostFactor = request.MaxPathLength * request.NavCostFactorFuncs.MaxCostFactorFunc(request.NavAreas);
            var sourceData = new NodePathSourceData();
            sourceData.Set(graph, request.Src, areas, tiledNavObstacle?.NodeObstacle, navCostFactor, request.NavCostFactorFuncs);
            var nodePath = GetNodePath(sourceData);
            request.Status = PathStatus.Invalid;
            if (nodePath == null)
            {
                request.SetContents(null);
                return;
            }
            
            // A NaN destination means a flood request; otherwise a path to Dst is searched.
            if (!request.Dst.IsNaN())
            {
                var goalNodes = _goalNodes;
                var pathNodes = _pathNodes;
                if (request.UseAStar)
                {
                    // The first node in the tight box around Dst (radius 0) is used as the start
                    // argument. The list is then refilled with DestinationRadius to form the goal
                    // set.
                    FillDestinationsList(graph, goalNodes, request, 0f);
                    var startNode = goalNodes.FirstOrDefault();
                    goalNodes.Clear();
                    FillDestinationsList(graph, goalNodes, request, request.DestinationRadius);
                    if (nodePath.FindAStarPath(startNode, goalNodes, pathNodes))
                    {
                        request.Status = PathStatus.Complete;
                        if (request.NavMeshPostProcessPath)
                            foreach (var pathProcessor in nodeGraphBuilder.PathProcessors)
                                pathNodes = pathProcessor.ProcessPath(nodePath, pathNodes);
                    }
                }
                else
                {
                    FillDestinationsList(graph, goalNodes, request, request.DestinationRadius);
                    if (nodePath.FindFloodPath(goalNodes, pathNodes))
                    {
                        request.Status = PathStatus.Complete;
                        if (request.NavMeshPostProcessPath)
                            foreach (var pathProcessor in nodeGraphBuilder.PathProcessors)
                                pathNodes = pathProcessor.ProcessPath(nodePath, pathNodes);
                    }
                }
                
                // Extract path corners and set request contents
                var corners = ExtractPathCorners(graph, pathNodes, areas, tiledNavObstacle?.NodeObstacle);
                request.SetContents(corners);

                _goalNodes.Clear();
                _pathNodes.Clear();
            }
            else
            {
                // Handle Flood requests
                Pathfinder<GraphNode>.FloodConditionCallback floodCondition = (origin, current, distanceToStart) => (origin.Center.SetY(0f) - current.Center.SetY(0f)).sqrMagnitude <= request.MaxPathLength * request.MaxPathLength;
                nodePath.FloodWhileConditionIsMet(floodCondition);

                request.FloodedPoints.Clear();
                foreach (var nodeInfo in nodePath.GetVisitedNodeInfos_Dijkstra())
                {
                    var node = nodeInfo.Key;
                    _pathNodes.Clear();
                    // Nodes with no backtrace are left out; otherwise the last element's
                    // cumulative distance is the distance to that node.
                    if (!nodePath.BacktracePath(node, _pathNodes, true))
                        continue;

                    request.FloodedPoints.Add(new FloodedPoint
                    {
                        Point = node.Center,
                        DistanceToStart = _pathNodes.Last().CumulativeDistance
                    });
                }
                
                _pathNodes.Clear();
            }
            
            // Balances the RefCount taken by GetNodePath; the early return above took no
            // reference.
            ReleaseNodePath(nodePath);
        }

        /// <summary>
        /// With no bounds, each graph is searched over its full AABB; only node links that carry a
        /// NavLink are returned.
        /// </summary>
        public IEnumerable<NavLink> GetNavLinks(Bounds? bounds)
        {
            return NodeBuilders.SelectMany(b => b.NodeGraph.GetLinks(bounds?.ToAABB() ?? b.NodeGraph.AABB).Where(l => l.NavLink != null).Select(l => l.NavLink));
        }

        /// <summary>
        /// Rebuilds each graph in turn, waiting for each builder before starting the next. It then
        /// attaches external links, runs the completion callback and clears the in-progress marker.
        /// </summary>
        private IEnumerator<NextUpdate> BuildNav(NavMeshUpdateParams updateParams)
        {
            _buildNavCrt = TimingScheduler.CurrentScheduler.CurrentUpdateable;

            if (Utl.GreaterThan(TiledNav_DebugDelay, 0f, 0.00001f))
                yield return NextUpdate.Seconds(TiledNav_DebugDelay);

            var sources = new List<NavMeshSceneDataSource>();
            foreach (NodeGraphBuilder builder in NodeBuilders)
            {
                if (updateParams.InputDataSources != null)
                    sources.AddRange(updateParams.InputDataSources.Where(d => (d.NavMeshSceneData as NodeGraphBuilderSceneData)?.BuilderDef == builder.NodeGraphBuilderDef));

                yield return Timing.Current.Call(builder.Build(updateParams.Root, updateParams.Bounds.ToAABB(), sources, updateParams.OutputSceneData, 1f), null);

                // The same list is reused for the next builder, so it is emptied after each build.
                sources.Clear();
            }

            InitExternalLinks();

            using (new UnityProfilerScope("BuildNav-Complete"))
            {
                updateParams.OnUpdateComplete?.Invoke();
                _buildNavCrt = null;
            }
        }

        /// <summary>
        /// Detaches external links before changing bounds; they return only when the next BuildNav
        /// completes.
        /// </summary>
        public void SetBounds(Bounds bounds)
        {
            UninitExternalLinks();
            var bb = bounds.ToAABB();
            foreach (NodeGraphBuilder nodeBuilder in NodeBuilders)
                nodeBuilder.SetBounds(bb);
        }

        public IEnumerable<Type> GetExpectedSceneDataTypes()
        {
            return TiledNavDef.GetExpectedSceneDataTypes();
        }

        /// <summary>
        /// Fills in a default root and output list, then starts the rebuild as a coroutine and
        /// returns at once.
        /// </summary>
        public void UpdateNavMesh(NavMeshUpdateParams updateParams)
        {
            if (updateParams.Root == null)
                updateParams.Root = NavMeshMap.NavigableRoot.transform;
            
            if (updateParams.GenerateOutputSceneData && updateParams.OutputSceneData == null)
                updateParams.OutputSceneData = new List<NavMeshSceneData>();

            Timing.RootTime.Start(BuildNav(updateParams),null);
        }

        public bool IsUpdatingNavMesh()
        {
            return _buildNavCrt != null;
        }

        public void RegisterNavLinkComponent(NavLinkComponent component)
        {
            component.CreateLink();
        }
        
        public void UnregisterNavLinkComponent(NavLinkComponent component)
        {
            component.RemoveLink();
        }

        /// <summary>
        /// Attaches every stored link to the graph for its areas; it does nothing if the links are
        /// already attached.
        /// </summary>
        private void InitExternalLinks()
        {
            if (_externalLinksAdded)
                return;
            
            foreach (var link in _externalLinks)
            {
                var nodeGraphBuilder = GetNodeBuilder(link.GetValidAreas());
                nodeGraphBuilder.NodeGraph.AddLink(link.NodeLink);
            }

            _externalLinksAdded = true;
        }

        /// <summary>
        /// Each link is removed from the graph it was attached to, not looked up again by area.
        /// </summary>
        private void UninitExternalLinks()
        {
            if (_externalLinksAdded)
            {
                foreach (var link in _externalLinks)
                {
                    link.NodeLink.Graph.RemoveLink(link.NodeLink);
                }
            }
            
            _externalLinksAdded = false;
        }
        
        /// <summary>
        /// An obstacle is added to every graph whose areas overlap its own, so it can be in several
        /// graphs.
        /// </summary>
        internal void AddObstacle(NodeObstacle obstacle)
        {
            var navAreas = new NavAreas(obstacle.Areas.AreaMask);
            foreach (NodeGraphBuilder nodeBuilder in NodeBuilders)
            {
                if (nodeBuilder.NavAreas.Intersects(navAreas))
                    nodeBuilder.NodeGraph.AddObstacle(obstacle, true);
            }
        }

        internal void RemoveObstacle(NodeObstacle obstacle)
        {
            var navAreas = new NavAreas(obstacle.Areas.AreaMask);
            foreach (NodeGraphBuilder nodeBuilder in NodeBuilders)
            {
                if (nodeBuilder.NavAreas.Intersects(navAreas))
                    nodeBuilder.NodeGraph.RemoveObstacle(obstacle, true);
            }
        }

        /// <summary>
        /// Combines the surface, original and effective areas of all nodes in the bounds, then
        /// checks them from the most restrictive set to the least to name why the areas are not
        /// walkable.
        /// </summary>
        public ErrorCode CheckWalkability(Bounds bounds, NavAreas areas)
        {
            var graph = GetNodeBuilder(areas)?.NodeGraph;
            if (graph == null)
                return new ErrorCode("CheckWalkability: area not contained in any node graph");
            
            var surfaceAreas = new NavAreas();
            var obstructedAreas = new NavAreas();
            var navObstaclesAreas = new NavAreas();
                    
            // Areas are combined across all nodes, so different nodes can each supply part of the
            // requested areas.
            foreach (var node in graph.GetNodes(bounds.ToAABB()))
            {
                surfaceAreas.AreaMask |= node.GetAreas(GraphNode.AreasType.Surface).AreaMask;
                obstructedAreas.AreaMask |= node.GetAreas(GraphNode.AreasType.Effective).AreaMask;
                navObstaclesAreas.AreaMask |= node.GetAreas(GraphNode.AreasType.Original).AreaMask;
            }

            if (obstructedAreas.Contains(areas))
                return ErrorCode.Success;
                    
            if (navObstaclesAreas.Contains(areas))
                return new ErrorCode("CheckWalkability: area is obstructed by actors or navigation obstacles");

            if (surfaceAreas.Contains(areas))
                return new ErrorCode("CheckWalkability: area is obstructed by static obstacles");

            return new ErrorCode("CheckWalkability: area does not contain the required walkable surfaces");
        }
    }
}
