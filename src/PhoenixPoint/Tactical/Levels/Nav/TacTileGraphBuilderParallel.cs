/*
 * Rebuilds a tactical navigation tile graph inside a bounding box and is driven as a frame-sliced
 * coroutine. Build first removes the old nodes and the links around them. It then casts straight
 * down over an XZ grid to find floor hits and turns each hit into a tile carrying the nav areas of
 * every agent surface that fits there. Tiles are then stripped of areas where the agent volume
 * overlaps geometry or lacks support under its radius. Finally it links each tile to neighbours in
 * four directions, using batched capsule and box sweeps to drop areas whose path is blocked.
 * SetBounds must run before Build, because it creates the TileGraph that every step reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Levels.Nav;
using Base.Levels.Nav.Tiled;
using Base.UI.MessageBox;
using Base.Utils;
using Base.Utils.Dbg;
using Base.Utils.Maths;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Utils;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.AI;

namespace PhoenixPoint.Tactical.Levels.Nav
{
    /// <summary>
    /// Node-graph builder whose NodeGraph is a TileGraph; the parallel steps run through
    /// ExecuteOnMainThread tasks, and the Unity physics batches are awaited as jobs.
    /// </summary>
    public class TacTileGraphBuilderParallel : Base.Levels.Nav.Tiled.NodeGraphBuilder
    {
        public TacTileGraphBuilderParallelDef TacTileGraphBuilderParallelDef => this.Def<TacTileGraphBuilderParallelDef>();
        /// <summary>
        /// Direct cast, so a map that is not a TacticalMap throws InvalidCastException when this is
        /// read.
        /// </summary>
        public TacticalMap TacticalMap => (TacticalMap)this.NavMeshMap;

        /// <summary>
        /// Shared caster used by CastForSurface; each call overwrites its line, layer mask and
        /// shape, so its settings from Init act only as defaults.
        /// </summary>
        private PhysicsCast _cast;
        private Transform _root;

        public ExecuteOnMainThread ExecuteOnMainThread { get; protected set; }

        #region NodeGraphBuilder


        /// <summary>
        /// Try to clip test for monsters bigger than human.
        /// </summary>
        [ConsoleVariable(Alias = "tile_graph_build_clip_test_big_monsters", Description = "Do clip tests for bigger monsters when building the nav graph.")]
        static public bool ClipTestBigMonsters = false;

        /// <summary>
        /// Null until the first SetBounds call, so Build and the size properties depend on that
        /// call.
        /// </summary>
        public override Base.Levels.Nav.Tiled.NodeGraph NodeGraph => TileGraph;
        public Base.Levels.Nav.Tiled.TileGraph TileGraph { get; protected set; }

        public Vector2 TileSize => TileGraph.TileSize;

        public Vector3 NodeSize => NodeGraph.NodeSize;

        /// <summary>
        /// Prepares the shared caster to hit floor and wall layers, including trigger colliders,
        /// and fetches the main-thread executor from the repository.
        /// </summary>
        public override void Init(BaseDef def, DefRepository repo)
        {
            base.Init(def, repo);

            this._cast = new PhysicsCast();
            this._cast.LayerMask = (int)UnityLayers.FloorWallsAll;
            // The predicate reads _root each time a cast runs, so hits are limited to children of
            // whatever root the latest Build stored.
            this._cast.FilterPredicate = result => result.Transform.IsChildOf(this._root);
            this._cast.QueryTrigger = QueryTriggerInteraction.Collide;

            this.ExecuteOnMainThread = repo.GetComponent<ExecuteOnMainThread>();
        }

        /// <summary>
        /// Rejects maps whose navigable root still carries a NavMeshSurface, since this builder
        /// replaces that navmesh with tiles.
        /// </summary>
        public override void SetMap(NavMeshMap map)
        {
            base.SetMap(map);

            if (map.NavigableRoot.GetComponent<NavMeshSurface>() != null)
            {
                throw new InvalidOperationException("The map's navigable root still has navmesh components. Update your Navigable from the correct prefab.");
            }
        }

        /// <summary>
        /// The first call creates the graph with the def's node size; later calls only move its
        /// bounds and keep the existing graph object.
        /// </summary>
        public override void SetBounds(AABB aabb)
        {
            if (this.TileGraph == null)
            {
                this.TileGraph = new Base.Levels.Nav.Tiled.TileGraph(this.TacticalMap, aabb, TacTileGraphBuilderParallelDef.NodeSize);
            }
            else
            {
                this.TileGraph.SetBounds(aabb);
            }
        }

        /// <summary>
        /// Steps run in order: clip the bounds, drop the old nodes and nearby links, build and
        /// filter tiles, then build links. Obstacles and links stay deactivated for the whole
        /// rebuild.
        /// </summary>
        public override IEnumerator<NextUpdate> Build(Transform root, AABB aabb, List<NavMeshSceneDataSource> inputSceneData, List<NavMeshSceneData> outputSceneData, float timeSlice = float.PositiveInfinity)
        {
            UnityProfilerScope profileScope = new UnityProfilerScope("TacBuildNav");

            using (profileScope)
            {
                this._root = root;
                Diag.LogMessage($"TileGraph update in bounds [min:{aabb.Min}, max:{aabb.Max}]");

                Stopwatch watch = Stopwatch.StartNew();
                uint startUpdateNumber = TimingScheduler.CurrentScheduler.UpdateNumber;

                TimeSlice slice = new TimeSlice(timeSlice);

                // Snaps the request to the node grid and clips it to the graph, so no node outside
                // the graph is touched.
                aabb = this.NodeGraph.AlignBounds(aabb).GetIntersection(this.NodeGraph.AABB);
                AABB linkBounds = aabb;
                // Links from nodes one cell outside the region, or up to the largest climb above
                // or below it, can end inside it, so those links must be rebuilt too.
                linkBounds.Expand(new Vector3(this.NodeSize.x, this.GetMaxTileClimb(), NodeSize.z));
                linkBounds = linkBounds.GetIntersection(this.NodeGraph.AABB);

                // Materialized now because the removals below change the graph that the
                // enumeration reads.
                List<NodeLink> adjacencyLinks = this.NodeGraph.GetAdjacencyLinks(linkBounds).ToList();

                NodeGraph.ActivateObstacles(false);
                NodeGraph.ActivateLinks(false);

                // The profiler scope is paused around each yield so that waiting frames are not
                // charged to the build.
                if (slice.IsElapsed)
                {
                    profileScope.Stop();
                    yield return NextUpdate.NextFrame;
                    profileScope.Start();
                    slice.Restart();
                }

                // Nodes go first, then the links gathered in the wider bounds; BuildAdjacency
                // recreates links over that same wider box.
                NodeGraph.RemoveNodes(aabb);

                foreach (NodeLink link in adjacencyLinks)
                {
                    NodeGraph.RemoveLink(link);
                }

                if (slice.IsElapsed)
                {
                    profileScope.Stop();
                    yield return NextUpdate.NextFrame;
                    profileScope.Start();
                    slice.Restart();
                }

                // Tiles must exist, with their areas already filtered, before adjacency reads
                // them, so the two coroutines run one after the other.
                profileScope.Stop();
                yield return Timing.Current.Call(this.BuildTiles(aabb, slice));
                yield return Timing.Current.Call(this.BuildAdjacency(linkBounds, slice));
                profileScope.Start();

                NodeGraph.ActivateLinks(true);
                NodeGraph.ActivateObstacles(true);

                watch.Stop();
                uint endUpdateNumber = TimingScheduler.CurrentScheduler.UpdateNumber;
                long updateCount = endUpdateNumber - startUpdateNumber;
                Diag.LogMessage($"Tile graph building took {watch.ElapsedMilliseconds}ms and {updateCount} frames");
            }
        }

        /// <summary>
        /// Default-initialized entries have LayerMask 0, which createTiles uses as the end marker
        /// of a column's hits.
        /// </summary>
        struct FloorHitData
        {
            public Vector3 Position;
            public Vector3 Normal;
            public LayerMask LayerMask;
        }

        #region Tile building

        /// <summary>
        /// Casts one downward ray per XZ grid point from the top of the box and stores up to
        /// MaxHits hits per column in a flat array. Column k uses slots k*MaxHits through
        /// k*MaxHits+MaxHits-1.
        /// </summary>
        class FloorRaycaster
        {
            /// <summary>
            /// Size of each column's block in FloorHits; createTiles reads the array in blocks of
            /// the same size.
            /// </summary>
            public const int MaxHits = 16;

            AABB _aabb;
            public FloorHitData[] FloorHits;
            PhysicsCast _cast;

            public FloorRaycaster(AABB aabb)
            {
                this._aabb = aabb;

                this._cast = new PhysicsCast();
                this._cast.LayerMask = (int)UnityLayers.FloorAllMask;
                this._cast.SingleResult = false;
                this._cast.MaxDistance = 100000;
                this._cast.QueryTrigger = QueryTriggerInteraction.Collide;
                this._cast.Ray.direction = Vector3.down;
                // Nearest hits come first, so each column is stored from highest to lowest, which
                // the overhead check in createTiles relies on.
                this._cast.SetOrderByDistance();
            }

            void CastFromPos(Vector3 pos, int castId)
            {
                this._cast.Ray.origin = pos;
                // Limits the ray to 0.1 below the box floor, with a minimum of 0.1; for example,
                // origin y 10 and Min.y 2 give 8.1.
                this._cast.MaxDistance = Mathf.Max(0.1f, pos.y - this._aabb.Min.y + 0.1f);
                this._cast.Cast();

                int startIndex = castId * FloorRaycaster.MaxHits;
                for (int i = 0; i < this._cast.Results.Count; i++)
                {
                    CastResult result = this._cast.Results[i];
                    FloorHits[startIndex + i] = new FloorHitData
                    {
                        Position = result.Point,
                        Normal = result.Normal,
                        LayerMask = 1 << result.Collider.gameObject.layer,
                    };
                }
            }

            public void DoRaycasts()
            {
                // XZ footprint of the box; the grid points are placed at its top height.
                Rect xzRect = Utl.MinMaxRect(TileGraph.To2D(this._aabb.Min), TileGraph.To2D(this._aabb.Max));
                ByRef<int> countHolder = new ByRef<int>(0);
                IEnumerable<Vector3> points = TacticalMap.PointsOnXZGrid(xzRect, this._aabb.Max.y, countHolder);

                // Sized from the count reported through countHolder, one MaxHits block per grid
                // point.
                this.FloorHits = new FloorHitData[countHolder.Value * FloorRaycaster.MaxHits];

                int index = 0;
                foreach (Vector3 pos in points)
                {
                    CastFromPos(pos, index);
                    index++;
                }
            }
        }

        /// <summary>
        /// Raycasts run on the calling thread; tile creation then runs in parallel as a task, and
        /// the new tiles are handed to FilterTileSupport.
        /// </summary>
        IEnumerator<NextUpdate> BuildTiles(AABB aabb, TimeSlice slice)
        {
            List<TacGraphNode> tiles = new List<TacGraphNode>();

            UnityProfilerScope profileScope = new UnityProfilerScope("TacBuildNav-BuildTiles");

            using (profileScope)
            {
                FloorRaycaster floorCaster = new FloorRaycaster(aabb);

                Stopwatch watch = Stopwatch.StartNew();
                floorCaster.DoRaycasts();
                Diag.LogMessage($"Racyasting took {watch.ElapsedMilliseconds/1000d}s");

                // create tiles
                void createTiles()
                {
                    // Tracking all values lets the per-thread lists be merged after Parallel.For
                    // finishes.
                    ThreadLocal<List<TacGraphNode>> tilesAtHolder = new ThreadLocal<List<TacGraphNode>>(() => new List<TacGraphNode>(), true);

                    const int CastJobsPerBatch = FloorRaycaster.MaxHits;

                    try
                    {
                        // One iteration per column, so a single worker handles all hits of a
                        // column in top-to-bottom order.
                        Parallel.For(0, floorCaster.FloorHits.Length / CastJobsPerBatch, id =>
                        {
                            List<TacGraphNode> tilesAt = tilesAtHolder.Value;
                            // Marks where this column's tiles begin in this thread's list, so the
                            // overhead check compares only against tiles from the same column.
                            int startIdx = tilesAt.Count;

                            int hitIndex = id * CastJobsPerBatch;
                            for (int i = 0; i < CastJobsPerBatch; i++)
                            {
                                FloorHitData floor = floorCaster.FloorHits[hitIndex + i];
                                if (floor.LayerMask == 0) break;

                                NodeAreas addedAreas = new NodeAreas();
                                foreach (NavWalkabilityData surface in TacticalMap.AgentWalkability)
                                {
                                    // Skips surfaces whose walkable layers do not include the
                                    // layer of the collider that was hit.
                                    if ((surface.WalkableLayers & floor.LayerMask) == 0) continue;

                                    NodeAreas surfaceAreas = new NodeAreas { AreaMask = surface.WalkableNavArea.AreaMask };

                                    // Walks back through the higher tiles of the column and
                                    // removes areas they already hold when they are within agent
                                    // height. Example: with AgentHeight 2 and floor y 3, a tile at
                                    // 4.5 (1.5 above) removes its areas, while a tile at 6 (3
                                    // above) ends the scan because every earlier tile is higher
                                    // still.
                                    for (int j = tilesAt.Count - 1; j >= startIdx && surfaceAreas.AreaMask != 0; j--)
                                    {
                                        if (tilesAt[j].Center.y - floor.Position.y > surface.AgentNavSettings.AgentHeight) break;

                                        NodeAreas otherAreas = tilesAt[j].OriginalAreas;

                                        surfaceAreas.AreaMask &= ~otherAreas.AreaMask;
                                    }

                                    if (surfaceAreas.AreaMask == 0) continue;

                                    // A surface that passes the headroom test still needs the
                                    // slope to be within its limit.
                                    if (!IsValidTile(floor.Normal, surface)) continue;

                                    addedAreas.AreaMask |= surfaceAreas.AreaMask;
                                }
                                if (addedAreas.AreaMask == 0) continue;

                                // A single node per floor hit carries the union of the areas of
                                // every surface that qualified.
                                TacGraphNode newTile = new TacGraphNode(floor.Position, addedAreas);

                                tilesAtHolder.Value.Add(newTile);
                            }
                        });

                        // add new TacGraphNodes
                        foreach (List<TacGraphNode> tilesAt in tilesAtHolder.Values)
                        {
                            // Nodes are added to the graph one at a time after the parallel loop,
                            // not from inside the workers.
                            tiles.AddRange(tilesAt);
                            foreach (TacGraphNode tileAt in tilesAt)
                            {
                                NodeGraph.AddNode(tileAt);
                            }
                        }
                    }
                    finally
                    {
                        // Disposed in finally so the thread-local storage is released even if the
                        // parallel loop throws.
                        tilesAtHolder.Dispose();
                    }
                };

                profileScope.Stop();
                // Runs createTiles off the coroutine as a task and resumes once it has completed.
                yield return Timing.Current.Call(this.ExecuteOnMainThread.RunAsTask(createTiles));
                profileScope.Start();

                slice.Restart();
            }

            yield return Timing.Current.Call(this.FilterTileSupport(tiles, slice));
        }

        /// <summary>
        /// Returns true at once when the agent radius is smaller than the smaller tile dimension.
        /// Otherwise it samples node-spaced points within the radius at the tile's height, and
        /// every sample needs a node with the surface's area within the allowed climb.
        /// </summary>
        bool HasSupport(GraphNode center, NavWalkabilityData surface)
        {
            NavSettings settings = surface.AgentNavSettings;
            NodeAreas validAreas = new NodeAreas {  AreaMask = surface.WalkableNavArea.GetBitMask() };
            float tileSize = Utl.Min(TileSize);
            if (settings.AgentRadius < tileSize)
            {
                return true;
            }

            Vector3 radiusMultiple = Utl.FloorToMultiple(Vector3.one * settings.AgentRadius, NodeSize);
            // A tenth of a tile of slack, so float drift in the step sums does not skip the last
            // row or column.
            float epsilon = tileSize / 10;

            for (float x = center.Center.x - radiusMultiple.x; x <= center.Center.x + radiusMultiple.x + epsilon; x += NodeSize.x)
            {
                for (float z = center.Center.z - radiusMultiple.z; z <= center.Center.z + radiusMultiple.z + epsilon; z += NodeSize.z)
                {
                    Vector3 point = new Vector3(x, center.Center.y, z);

                    float dist = (point - center.Center).magnitude;
                    // The tile itself is skipped, and samples outside the radius are ignored,
                    // which makes the sampled footprint a disc.
                    if (Utl.IsZero(dist)) continue;
                    if (dist > settings.AgentRadius) continue;

                    // The allowed climb is the larger of the height change at the max slope and
                    // AgentClimb per grid step. Example: a diagonal neighbour one step away with
                    // NodeSize 0.5 has dist 0.707, which at 45° gives 0.707, while the step term
                    // is AgentClimb times 1.
                    float climbSlope = dist * Mathf.Tan(Mathf.Deg2Rad * settings.AgentMaxSlope);
                    float xOffset = Mathf.Max(Mathf.Abs(point.x - center.Center.x) / NodeSize.x, Mathf.Abs(point.z - center.Center.z) / NodeSize.z);
                    float climbOffset = settings.AgentClimb * xOffset;
                    float climb = Mathf.Max(climbSlope, climbOffset);
                    GraphNode hit = NodeGraph.GetNode(point, validAreas, null, climb, GraphNode.AreasType.Surface);
                    if (hit == null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true if the agent volume swept from src to dst hits anything. A valid capsule is
        /// tested against every walkable layer. Otherwise the lifted prism boxes are tested against
        /// floor layers, then the plain prism boxes against wall layers, and the first hit returns.
        /// </summary>
        bool CastForSurface(NavWalkabilityData surface, Vector3 src, Vector3 dst)
        {
            this._cast.SetLine(src, dst);

            NavSettings settings = surface.AgentNavSettings;
            if (settings.HasValidCapsule())
            {
                this._cast.LayerMask = (int)surface.WalkableLayers;
                this._cast.Capsule = settings.GetCapsule();
                return _cast.Cast();
            }

            this._cast.LayerMask = (int)surface.WalkableLayers & (int)UnityLayers.FloorAllMask;

            // 1. lifted by CeilHeight -- check against only floor first
            List<Box> liftedBoxes = settings.GetPrismLifted();
            for (int i = 0; i < liftedBoxes.Count; i++)
            {
                this._cast.Box = liftedBoxes[i];

                if (_cast.Cast())
                {
                    return true;
                }
            }

            // 2. agent height - check against world only
            this._cast.LayerMask = (int)surface.WalkableLayers & (int)UnityLayers.WallsAllMask;
            List<Box> boxes = settings.GetPrism();
            for (int i = 0; i < boxes.Count; i++)
            {
                this._cast.Box = boxes[i];

                if (_cast.Cast())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Some tiles do not have actual floor or world beneath them (e.g. a platform tile corner),
        /// yet they don't even shrink -> agent would walk on them without falling.
        /// This checks/prevents that.
        /// </summary>
        IEnumerator<NextUpdate> FilterTileSupport(List<TacGraphNode> tiles, TimeSlice slice)
        {
            UnityProfilerScope profileScope = new UnityProfilerScope("TacBuildNav-FilterTileSupport");

            using (profileScope)
            {
                // exclude tiles which exist under already existing levels' geoscapes
                foreach (TacGraphNode tile in tiles)
                {
                    // The time slice is checked between tiles because this loop runs on the
                    // coroutine's own thread.
                    if (slice.IsElapsed)
                    {
                        profileScope.Stop();
                        yield return NextUpdate.NextFrame;
                        profileScope.Start();
                        slice.Restart();
                    }

                    NodeAreas surfacesHitAreas = NodeAreas.None;

                    foreach (NavWalkabilityData surface in TacticalMap.AgentWalkability)
                    {
                        // With src equal to dst the sweep is an overlap test at the tile centre;
                        // any surface whose volume touches geometry there loses its areas.
                        if (!CastForSurface(surface, tile.Center, tile.Center)) continue;

                        surfacesHitAreas.AreaMask |= surface.WalkableNavArea.AreaMask;
                    }

                    tile.SetOriginalAreas(new NodeAreas { AreaMask = tile.OriginalAreas.AreaMask & ~surfacesHitAreas.AreaMask });
                }

                // Runs in parallel per tile. A surface that the tile still fully holds keeps its
                // areas only if HasSupport passes.
                Action checkFloors = () => Parallel.ForEach(tiles, tile =>
                {
                    foreach (NavWalkabilityData surface in TacticalMap.AgentWalkability)
                    {
                        NodeAreas surfaceAreas;
                        surfaceAreas = new NodeAreas { AreaMask = surface.WalkableNavArea.AreaMask };

                        if (!tile.OriginalAreas.Contains(surfaceAreas)) continue;

                        if (HasSupport(tile, surface)) continue;

                        tile.SetOriginalAreas(new NodeAreas { AreaMask = tile.OriginalAreas.AreaMask & ~surfaceAreas.AreaMask });
                    }
                });

                profileScope.Stop();
                yield return Timing.Current.Call(this.ExecuteOnMainThread.RunAsTask(checkFloors));
                profileScope.Start();

                slice.Restart();
            }
        }

        /// <summary>
        /// A tile is valid when its normal is within the surface's max slope of straight up; for
        /// example, 30° passes a 45° limit.
        /// </summary>
        bool IsValidTile(Vector3 tileNormal, NavWalkabilityData surface)
        {
            if (Vector3.Angle(Vector3.up, tileNormal) > surface.AgentNavSettings.AgentMaxSlope)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Graph adjacency building

        /// <summary>
        /// Minimum number of commands per job passed to the capsule and box ScheduleBatch calls.
        /// </summary>
        const int CastJobsPerBatch = 16;

        /// <summary>
        /// The larger of AgentClimb and the rise across one node at max slope. Example: with
        /// NodeSize 0.5 and 45° the rise is 0.5, so AgentClimb 0.3 gives 0.5.
        /// </summary>
        float GetTileClimb(NavSettings settings)
        {
            float slopeMove = Mathf.Tan(settings.AgentMaxSlope * Mathf.Deg2Rad);
            return Mathf.Max(settings.AgentClimb, NodeSize.x * slopeMove, NodeSize.z * slopeMove);
        }

        float GetMaxTileClimb()
        {
            // LINQ Max throws when AgentWalkability is empty.
            return TacticalMap.AgentWalkability.Max(w => GetTileClimb(w.AgentNavSettings));
        }

        IEnumerator<NextUpdate> BuildAdjacency(AABB aabb, TimeSlice slice)
        {
            UnityProfilerScope profileScope = new UnityProfilerScope("TacBuildNav-BuildAdjacency");

            using (profileScope)
            {
                float maxTileClimb = GetMaxTileClimb();

                // Only half of the eight neighbours are listed; since links are bidirectional, the
                // other four directions come from the neighbouring tiles' own passes.
                Vector3[] directions =
                {
                    new Vector3(0, 0, NodeSize.z),
                    new Vector3(NodeSize.x, 0, NodeSize.z),
                    new Vector3(NodeSize.x, 0, 0),
                    new Vector3(NodeSize.x, 0, -NodeSize.z),
                };

                using (ThreadLocal<List<LinkData>> linkCandidatesHolder = new ThreadLocal<List<LinkData>>(() => new List<LinkData>(), true))
                using (SurfaceCollisionChecker surfaceChecker = new SurfaceCollisionChecker(this.TacticalMap.AgentWalkability))
                {
                    void buildCandidates()
                    {
                        // Each worker appends candidates to its own thread-local list; the checker
                        // serializes the shared cast queue internally.
                        Parallel.ForEach(this.NodeGraph.GetNodes(aabb), (tile, s) =>
                        {
                            List<LinkData> linkCandidates = linkCandidatesHolder.Value;

                            foreach (Vector3 dir in directions)
                            {
                                this.AddValidMoveLinks(tile, dir, maxTileClimb, aabb, surfaceChecker, linkCandidates);
                            }
                        });
                    }

                    buildCandidates();
                    // Scheduled only after every candidate has queued its casts, because each
                    // entry's start indices refer to these command lists.
                    JobHandle job = surfaceChecker.CreateCastJob();
                    profileScope.Stop();
                    // Waits on the job through the main-thread executor before any hit array is
                    // read.
                    yield return Timing.Current.Call(this.ExecuteOnMainThread.WaitForJob(job, true));
                    profileScope.Start();
                    slice.Restart();

                    // we've collided those clips with our own geometry, which is not walkable
                    // if a link has an allowed walk surface missing, add it as a walk link (increment area count)
                    foreach (List<LinkData> linkCandidates in linkCandidatesHolder.Values)
                    {
                        foreach (LinkData candidate in linkCandidates)
                        {
                            // Only areas that both tiles share and that no sweep blocked become
                            // link areas; candidates with none left are dropped.
                            NodeAreas collisions = surfaceChecker.GetSurfacesHitAreas(candidate.EntryIndex);
                            NodeAreas commonAreas = new NodeAreas { AreaMask = candidate.From.OriginalAreas.AreaMask & candidate.To.OriginalAreas.AreaMask };
                            NodeAreas addAreas = new NodeAreas { AreaMask = commonAreas.AreaMask & ~collisions.AreaMask };
                            if (addAreas.AreaMask == 0) continue;

                            NodeLink link = new NodeLink(candidate.From, candidate.To, addAreas) { Bidirectional = true };
                            this.NodeGraph.AddLink(link);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks for nodes in the column at node.Center+delta within maxTileClimb in height. For
        /// each surface both tiles must hold its areas and be within that surface's own climb, and
        /// then the sweeps for those surfaces are queued.
        /// </summary>
        void AddValidMoveLinks(GraphNode node, Vector3 delta, float maxTileClimb, AABB aabb, SurfaceCollisionChecker surfaceChecker, List<LinkData> linkCandidates)
        {
            // Targets outside the adjacency box are skipped; the neighbour column's own pass
            // covers any link with a reversed direction.
            if (!aabb.Contains(node.Center + delta)) return;

            List<GraphNode> nodes = TileGraph.GetNodes(node.Center + delta);
            if (nodes == null) return;

            // Narrows the column to the index span [min, max) whose heights fall in the climb
            // window.
            if (!TileGraph.GetNodeRange(nodes, node.Height - maxTileClimb, node.Height + maxTileClimb, out int min, out int max))
            {
                return;
            }

            for (int i = min; i < max; i++)
            {
                GraphNode other = nodes[i];

                // agent surface information
                //  Different agents agents have different walkability counts(one surface per agent type)
                //  We need to check whether we're allowed to walk on this surface type for both tiles
                //  AND whether the tiles are close enough in height for this surface to be walkable
                NodeAreas linkAreas = new NodeAreas();
                foreach (NavWalkabilityData surface in TacticalMap.AgentWalkability)
                {
                    NodeAreas fromTile = new NodeAreas(node.OriginalAreas.AreaMask & other.OriginalAreas.AreaMask);
                    NodeAreas surfaceAreas = new NodeAreas(surface.WalkableNavArea.AreaMask);
                    if (!fromTile.Contains(surfaceAreas)) continue;

                    // the tiles are too far appart height wise
                    float climb = GetTileClimb(surface.AgentNavSettings);
                    if (Mathf.Abs(node.Height - other.Height) > climb) continue;

                    linkAreas.AreaMask |= surface.WalkableNavArea.AreaMask;
                }
                if (linkAreas.AreaMask == 0) continue;

                // The returned index lets the candidate look up its cast results after the job has
                // completed.
                int index = surfaceChecker.AddCastForSurfaces(node.Center, other.Center, linkAreas);

                linkCandidates.Add(new LinkData { From = node, To = other, EntryIndex = index });
            }
        }

        struct LinkData
        {
            public GraphNode From;
            public GraphNode To;
            public int EntryIndex;
        }

        /// <summary>
        /// Queues capsule and box sweeps per candidate link, runs them as one batched physics job,
        /// and reports which surfaces were blocked. Reading the results repeats the surface order
        /// and skip rules used when queuing, so the surfaces and ClipTestBigMonsters must stay
        /// unchanged in between.
        /// </summary>
        class SurfaceCollisionChecker : IDisposable
        {
            public int EntryCount => this._castEntries.Count;

            List<NavWalkabilityData> _surfaces;
            readonly List<CastEntry> _castEntries = new List<CastEntry>();

            /// <summary>
            /// Persistent native command lists, released in Dispose together with the hit arrays
            /// created by CreateCastJob.
            /// </summary>
            NativeList<CapsulecastCommand> _capsuleCasts;
            NativeArray<RaycastHit> _capsuleHits;

            NativeList<BoxcastCommand> _boxCasts;
            NativeArray<RaycastHit> _boxHits;

            public SurfaceCollisionChecker(List<NavWalkabilityData> surfaces)
            {
                this._surfaces = surfaces;

                this._capsuleCasts = new NativeList<CapsulecastCommand>(Allocator.Persistent);
                this._boxCasts = new NativeList<BoxcastCommand>(Allocator.Persistent);
            }

            public void Dispose()
            {
                this._capsuleCasts.Dispose();
                this._boxCasts.Dispose();
                this._capsuleHits.Dispose();
                this._boxHits.Dispose();
            }

            /// <summary>
            /// Normalizes the direction unless its length is zero. When a surface has no valid
            /// capsule and ClipTestBigMonsters is off, no command is queued, so that surface is
            /// never reported as blocked.
            /// </summary>
            void AddCastCommandForSurface(NavWalkabilityData surface, Vector3 src, Vector3 dst)
            {
                Vector3 line = dst - src;
                float dist = line.magnitude;
                if (!Utl.IsZero(dist))
                {
                    line /= dist;
                }

                NavSettings settings = surface.AgentNavSettings;
                if (settings.HasValidCapsule())
                {
                    Capsule capsule = settings.GetCapsule();
                    this._capsuleCasts.Add(new CapsulecastCommand(
                        src + capsule.p0,
                        src + capsule.p1,
                        capsule.r,
                        line,
                        dist,
                        (int)surface.WalkableLayers));
                }
                else if (ClipTestBigMonsters)
                {
                    List<Box> boxes = settings.GetPrism();
                    foreach (Box box in boxes)
                    {
                        this._boxCasts.Add(new BoxcastCommand(
                            src + box.Center,
                            box.Extents,
                            box.Rotation,
                            line,
                            dist,
                            (int)surface.WalkableLayers));
                    }
                }
            }

            public int AddCastForSurfaces(Vector3 src, Vector3 dst, NodeAreas areas)
            {
                // The lock keeps each entry's start indices consistent with the commands appended
                // for it when parallel workers call this.
                lock (this)
                {
                    CastEntry entry = new CastEntry
                    {
                        CapsuleIndex = this._capsuleCasts.Length,
                        BoxIndex = this._boxCasts.Length,
                        Areas = areas
                    };
                    foreach (NavWalkabilityData surface in this._surfaces)
                    {
                        NodeAreas surfaceAreas = new NodeAreas(surface.WalkableNavArea.AreaMask);
                        if (!areas.Contains(surfaceAreas)) continue;
                        AddCastCommandForSurface(surface, src, dst);
                    }

                    this._castEntries.Add(entry);

                    return this._castEntries.Count - 1;
                }
            }

            /// <summary>
            /// Recreates both hit arrays with one slot per queued command, schedules the capsule
            /// and box batches, and returns a handle that waits on both.
            /// </summary>
            public JobHandle CreateCastJob()
            {
                // Allocate the results array to hold the RaycastHit results returned from the commands
                if (this._capsuleHits.IsCreated)
                {
                    this._capsuleHits.Dispose();
                }
                this._capsuleHits = new NativeArray<RaycastHit>(this._capsuleCasts.Length, Allocator.Persistent);
                JobHandle capsuleCastJob = CapsulecastCommand.ScheduleBatch(this._capsuleCasts, this._capsuleHits, CastJobsPerBatch);

                if (this._boxHits.IsCreated)
                {
                    this._boxHits.Dispose();
                }
                this._boxHits = new NativeArray<RaycastHit>(this._boxCasts.Length, Allocator.Persistent);
                JobHandle boxCastJob = BoxcastCommand.ScheduleBatch(this._boxCasts, this._boxHits, CastJobsPerBatch);

                return JobHandle.CombineDependencies(capsuleCastJob, boxCastJob);
            }

            public NodeAreas GetSurfacesHitAreas(int index)
            {
                // A negative index means no cast data, which is reported as no areas blocked.
                if (index < 0) return NodeAreas.None;

                // CastEntry is a struct, so this copy's indices can be advanced as read cursors
                // without changing the stored entry.
                CastEntry entry = this._castEntries[index];

                NodeAreas surfaceAreas = new NodeAreas();

                foreach (NavWalkabilityData surface in this._surfaces)
                {
                    NodeAreas areas = new NodeAreas(surface.WalkableNavArea.AreaMask);
                    if (!entry.Areas.Contains(areas)) continue;


                    NavSettings settings = surface.AgentNavSettings;
                    if (settings.HasValidCapsule())
                    {
                        // A non-null collider means the sweep hit something, which blocks this
                        // surface's areas.
                        if (this._capsuleHits[entry.CapsuleIndex++].collider != null)
                        {
                            surfaceAreas.AreaMask |= areas.AreaMask;
                        }
                    }
                    else if (ClipTestBigMonsters)
                    {
                        List<Box> boxes = settings.GetPrism();
                        for (int i = 0; i < boxes.Count; i++)
                        {
                            // Any box in the prism that hits blocks the surface; the cursor still
                            // advances past all of its boxes.
                            if (this._boxHits[entry.BoxIndex + i].collider != null)
                            {
                                surfaceAreas.AreaMask |= areas.AreaMask;
                                break;
                            }
                        }

                        entry.BoxIndex += boxes.Count;
                    }
                }

                return surfaceAreas;
            }

            /// <summary>
            /// Positions of the entry's first capsule and box commands, plus the areas whose
            /// surfaces had casts queued.
            /// </summary>
            struct CastEntry
            {
                public int CapsuleIndex;
                public int BoxIndex;
                public NodeAreas Areas;
            }
        }

        #endregion
        #endregion
    }
}
