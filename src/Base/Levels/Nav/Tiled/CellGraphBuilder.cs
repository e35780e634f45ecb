/*
 * Builds or rebuilds a grid navigation graph of cells inside an aligned region, either by
 * sphere-casting physics colliders or by adding cell data recorded from earlier builds. Build
 * first removes the affected cells and the links around them. With no input data, it gathers
 * lattice lines through the region's border cells, casts each line forwards and backwards on the
 * main thread, and turns the entry and exit hits into blocked intervals along that line. Cells are
 * then created where a z line is unblocked, free directions come from whether the segment to a
 * neighbour crosses an interval, and areas and links come from whether each agent profile fits and
 * can move. With input data, recorded cells are added directly, and only the seams between
 * recorded pieces are reconciled before areas and links are rebuilt. SetBounds must run before
 * Build, because the graph, its node size and the boundary tracker are all created there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Base.Core;
using Base.Defs;
using Base.Utils;
using Base.Utils.Dbg;
using Base.Utils.Maths;
using UnityEngine;
using Base.Build;
using Base.Serialization.General;

namespace Base.Levels.Nav.Tiled {
    /// <summary>
    /// Builds a cell graph navigation graph.
    /// </summary>
    public class CellGraphBuilder : NodeGraphBuilder {
        /// <summary>
        /// Filled on first access to PrimaryDirections from the current graph's node size, so
        /// CellGraph must already exist by then.
        /// </summary>
        private List<Vector3> _primaryDirections;
        /// <summary>
        /// Collects the node-size-aligned AABBs of recorded scene data added during a build.
        /// SetBounds replaces it, which drops every earlier boundary.
        /// </summary>
        private BoundaryTracker _boundaryTracker;

        public CellGraphBuilderDef CellGraphBuilderDef => this.Def<CellGraphBuilderDef>();
        /// <summary>
        /// Scales the sphere radius used for casting, relative to half the smallest node dimension.
        /// </summary>
        public float CellCastRadiusRatio => CellGraphBuilderDef.CellCastRadiusRatio;

        /// <summary>
        /// Gets the cell graph.
        /// </summary>
        public override NodeGraph NodeGraph => CellGraph;

        /// <summary>
        /// Gets the cell graph.
        /// </summary>
        public CellGraph CellGraph { get; protected set; }

        /// <summary>
        /// Gets the primary directions relative to this graph.
        /// </summary>
        public List<Vector3> PrimaryDirections => _primaryDirections ??= GetPrimaryDirections();

        /// <summary>
        /// Sets the bounds.
        /// </summary>
        /// <param name="aabb">The AABB.</param>
        public override void SetBounds(AABB aabb) {
            // The first call creates the graph with the def's node size. Later calls only resize
            // it, so the same CellGraph instance is kept.
            if (CellGraph == null) {
                CellGraph = new CellGraph(this.NavMeshMap, aabb, CellGraphBuilderDef.NodeSize);
            }
            else {
                CellGraph.SetBounds(aabb);
            }

            // The boundary tracker is rebuilt with the graph's final size and AABB after every
            // bounds change.
            _boundaryTracker = new BoundaryTracker(CellGraph.NodeSize, CellGraph.AABB);
        }

        /// <summary>
        /// Adds the AABB.
        /// </summary>
        /// <param name="aabb">The AABB.</param>
        private void AddSceneDataAABB(AABB aabb) {
            // Snaps both corners to multiples of the node size so that boundaries of recorded
            // pieces line up with cell edges before they are tracked.
            aabb.Min = aabb.Min.RoundToMultiple(CellGraph.NodeSize);
            aabb.Max = aabb.Max.RoundToMultiple(CellGraph.NodeSize);
            _boundaryTracker.Add(aabb);
        }
        
        /// <summary>
        /// Adds the linear index of every cell covered by the AABB, with both index ranges
        /// inclusive, to a set shared by parallel callers.
        /// </summary>
        private void AddCellIndicesToSet(AABB aabb, HashSet<int> cellIndices) {
            var boundsIndices = CellGraph.GetBoundsIndices(aabb);
            
            for (int x = boundsIndices.xMin; x <= boundsIndices.xMax; x++) {
                for (int y = boundsIndices.yMin; y <= boundsIndices.yMax; y++) {
                    for (int z = boundsIndices.zMin; z <= boundsIndices.zMax; z++) {
                        var ind = new Vector3Int(x, y, z);
                        var linearInd = CellGraph.BoundsInt.Vector2LinearIndex(ind);
                        // This runs from Parallel.ForEach on a single shared HashSet, which is not
                        // thread-safe, so each add takes the set's lock. Cells covered by several
                        // boundaries collapse into one entry.
                        lock(cellIndices) cellIndices.Add(linearInd);
                    }
                }
            }
        }
        
        /// <summary>
        /// Makes the free flags of a seam cell and each of its positive-direction neighbours agree.
        /// A neighbour is only considered when it lies inside the graph and is also in the seam
        /// set.
        /// </summary>
        private void MakeReflexive(int cellIndex, HashSet<int> cellIndices) {
            var xyz = CellGraph.BoundsInt.Linear2VectorIndex(cellIndex);
            var cell = (CellNode)CellGraph.Nodes[xyz];
            
            foreach (var dir in PrimaryDirections) {
                var primaryDir = GetPrimaryDirectionInt(dir, CellGraph.NodeSize);
                var adjacentInd = xyz + primaryDir;
                if (CellGraph.BoundsInt.ContainsClosed(adjacentInd)) {
                    var linearInd = CellGraph.BoundsInt.Vector2LinearIndex(adjacentInd);
                    // Only neighbours that are also seam cells are compared, so cells away from
                    // the recorded boundaries are left untouched.
                    if (cellIndices.Contains(linearInd)) {
                        var forwardTaken = false;
                        var backwardTaken = false;
                        var ind1 = 0;
                        var ind2 = 0;
                        // A missing cell counts as not free. A free direction that points at an
                        // absent neighbour therefore mismatches and gets closed below.
                        if (cell != null) {
                            ind1 = Directions.Vector2Index(primaryDir);
                            forwardTaken = cell.IsDirectionFree(ind1);
                        }
                        var adjcentCell = (CellNode)CellGraph.Nodes[adjacentInd];
                        if (adjcentCell != null) {
                            ind2 = Directions.Vector2Index(primaryDir * -1);
                            backwardTaken = adjcentCell.IsDirectionFree(ind2);
                        }
                        
                        // If only one side says free, both sides are set to not free. For example,
                        // if A is free toward +x but B is not free toward -x, both flags become
                        // false. Matching flags are left as they are.
                        if (forwardTaken != backwardTaken) {
                            lock (CellGraph) {
                                cell?.SetDirectionFree(ind1, false);
                                adjcentCell?.SetDirectionFree(ind2, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recorded pieces are built separately, so their free directions may disagree where two
        /// pieces meet. This step reconciles only the cells on tracked boundaries.
        /// </summary>
        private void MakeBoundaryFreeDirectionsReflexive() {
            var borderIndices = new HashSet<int>();
            // The set must be complete before the next step, because MakeReflexive reads it to
            // decide which neighbours count as seam cells.
            Parallel.ForEach(_boundaryTracker.GetAllBoundaries(),
                (aabb) => AddCellIndicesToSet(aabb, borderIndices));
            
            Parallel.ForEach(borderIndices, (i) => MakeReflexive(i, borderIndices));
        }
        
        /// <summary>
        /// Build path for recorded data: cells already exist with free directions, so only the
        /// seams are fixed before areas are computed. Areas must be known before links, because
        /// links depend on them.
        /// </summary>
        private void BuildFromInputData(
            BoundsInt affectedBoundsInt,
            BoundsInt adjacencyBoundsInt) {
            MakeBoundaryFreeDirectionsReflexive();
            BuildCellAreas(affectedBoundsInt);
            BuildCellAdjacency(adjacencyBoundsInt);
        }

        public override IEnumerator<NextUpdate> Build(
            Transform root, AABB aabb,
            List<NavMeshSceneDataSource> inputSceneData,
            List<NavMeshSceneData> outputSceneData,
            float timeSlice = Single.PositiveInfinity)
            => BuildInternal(root, aabb, inputSceneData, outputSceneData, timeSlice);
        
        /// <summary>
        /// Rebuilds only the part of the graph touched by aabb. The caller resumes this on each
        /// yielded NextUpdate, and timeSlice limits how long the main-thread casting may run per
        /// frame.
        /// </summary>
        private IEnumerator<NextUpdate> BuildInternal(
            Transform root, AABB aabb,
            List<NavMeshSceneDataSource> inputSceneData,
            List<NavMeshSceneData> outputSceneData,
            float timeSlice) {
            using (var profilerScope = new UnityProfilerScope("CellGraphBuild")) {
                // Hits count only when the collider's transform is root or one of its descendants,
                // so geometry outside the built hierarchy is ignored.
                bool Predicate(CastResult result) => result.Transform.IsChildOf(root);

                var stopWatch = Stopwatch.StartNew();
                var timing = Timing.Current;
                var frameStart = timing.Scheduler.UpdateNumber;

                // Snaps the request to the cell grid, then intersects the affected bounds with the
                // whole graph so that indices never leave the graph.
                aabb = CellGraph.AlignBounds(aabb);
                var boundsIndices = CellGraph.GetBoundsIndices(CellGraph.AABB);
                var graphBoundsFromIndices = CellGraph.GetBoundsFromIndices(boundsIndices);
                var affectedBounds = GetAffectedBounds(aabb);
                affectedBounds = graphBoundsFromIndices.GetIntersection(affectedBounds);
                var affectedBoundsInt = CellGraph.GetBoundsIndices(affectedBounds);
                // Adjacency is the affected box grown by one cell on every side and clamped to the
                // graph. For example, affected x 4..7 becomes 3..8, or 0..8 if the graph starts at
                // 0. This lets links and free directions to the surrounding cells be rebuilt.
                var adjacencyBoundsInt = affectedBoundsInt;
                adjacencyBoundsInt.min -= Vector3Int.one;
                adjacencyBoundsInt.max += Vector3Int.one;
                adjacencyBoundsInt.ClampToBounds(boundsIndices);
                var adjacencyBounds = CellGraph.GetBoundsFromIndices(adjacencyBoundsInt);

                // Links are collected into a list before any removal, so the enumeration does not
                // run over the graph while it changes.
                var graphElements = NodeGraph.GetAdjacencyLinks(adjacencyBounds).ToList();
                // Obstacles and links stay inactive while the region is rebuilt and are turned
                // back on at the end.
                CellGraph.ActivateObstacles(false);
                CellGraph.ActivateLinks(false);
                NodeGraph.RemoveNodes(affectedBounds);
                foreach (var link in graphElements) {
                    NodeGraph.RemoveLink(link);
                }

                var executeOnMainThread = GameUtl.GameComponent<ExecuteOnMainThread>();
                // With no recorded data, the region is measured from physics; otherwise the
                // recorded cells are replayed.
                if (inputSceneData == null || inputSceneData.Count == 0) {
                    // Spans from the far corner of the minimum adjacency cell to the far corner of
                    // the maximum one, that is, each cell centre offset by half a node size. Every
                    // sweep line is clipped to this box.
                    var lineAABB = new AABB(
                        CellGraph.Nodes.Coordinates(adjacencyBoundsInt.min) - CellGraph.NodeSize * 0.5f,
                        CellGraph.Nodes.Coordinates(adjacencyBoundsInt.max) + CellGraph.NodeSize * 0.5f);

                    // The order here matters. Lines must be cast before they are swept into
                    // intervals, cells must exist before free directions are set, and free
                    // directions must be known before areas, which in turn must be known before
                    // links.
                    void BuildFromCasts() {
                        var sweepLines = GetAllSweepLines(adjacencyBoundsInt, lineAABB);

                        // ORs the walkable layers of all agent profiles, starting from 0, so one
                        // cast finds everything that blocks any agent.
                        var castLayerMask = NavMeshMap.AgentWalkability.Aggregate(0,
                            (m, w) => (int) w.WalkableLayers | m);
                        // Radius is half the smallest node dimension times the ratio. For example,
                        // node size (0.5, 0.25, 0.5) with ratio 0.75 gives 0.25 / 2 * 0.75 =
                        // 0.09375. SingleResult false asks for every hit along the line, not only
                        // the first.
                        var castSettings = new PhysicsCast {
                            Sphere = new Sphere(Vector3.zero,
                                CellGraph.NodeSize.Min() / 2 * CellCastRadiusRatio),
                            LayerMask = castLayerMask,
                            SingleResult = false,
                            FilterPredicate = Predicate
                        }; 
                        // Distance ordering is what ProcessForwardCast relies on to add intervals
                        // already sorted by start.
                        castSettings.SetOrderByDistance();
                        // The casts run as a coroutine through ExecuteOnMainThread, because Unity
                        // physics queries are main-thread only. The call waits for that coroutine
                        // to finish before the lines are swept.
                        executeOnMainThread.WaitForCoroutine(timing, SetSweepLineCastResults(sweepLines, castSettings, timeSlice));
                        SweepAllLines(sweepLines);
                        // Drawing is scheduled back to the main thread and does not delay the rest
                        // of the build.
                        executeOnMainThread.ScheduleAction(() => DebugDrawSweepLines(sweepLines, adjacencyBounds));
                        
                        CreateCells(affectedBoundsInt, sweepLines);
                        SetCellFreeDirections(adjacencyBoundsInt, sweepLines);
                        BuildCellAreas(affectedBoundsInt);
                        BuildCellAdjacency(adjacencyBoundsInt);
                    }
                    // The profiler scope is paused around the yield so that frames spent waiting
                    // for the task are not charged to it.
                    profilerScope.Stop();
                    var buildFromCastsTask = executeOnMainThread.RunAsTask(BuildFromCasts);
                    yield return timing.Call(buildFromCastsTask);
                    profilerScope.Start();

                    // Records the freshly built cells relative to root's pose so that a later
                    // build can replay them.
                    if (outputSceneData != null) {
                        RecordSceneData(outputSceneData, root.position, root.rotation, aabb);
                    }
                }
                else {
                    // Each recorded cell is added straight to the graph, and the piece's
                    // transformed bounds are tracked for seam fixing.
                    foreach (var d in inputSceneData) {
                        var data = (NodeGraphBuilderSceneData)d.NavMeshSceneData;
                        data.AddToBuilder(this, d.Position, d.Rotation);
                        AddSceneDataAABB(data.GetTransformedAABB(d.Position, d.Rotation));
                    }

                    profilerScope.Stop();
                    // Seam fixing, areas and links run as a task, and the coroutine yields until
                    // that task completes.
                    var buildFromDataTask = executeOnMainThread.RunAsTask(() => BuildFromInputData(affectedBoundsInt, adjacencyBoundsInt));
                    yield return timing.Call(buildFromDataTask);
                    profilerScope.Start();

                    // Recorded data is passed on as it was given, so the output lists the same
                    // scene data objects as the input.
                    outputSceneData?.AddRange(inputSceneData.Select(d => d.NavMeshSceneData));
                }
                
                // Reactivation happens in the reverse order of the deactivation above.
                CellGraph.ActivateLinks(true);
                CellGraph.ActivateObstacles(true);
                stopWatch.Stop();
                var frames = timing.Scheduler.UpdateNumber - frameStart;
                Diag.LogMessage($"Cell graph building took {stopWatch.ElapsedMilliseconds}ms and {frames} frames");
            }
        }

        /// <summary>
        /// Gets the primary directions relative to this graph.
        /// </summary>
        /// <returns>List&lt;Vector3&gt;.</returns>
        private List<Vector3> GetPrimaryDirections() {
            // Keeps one direction of each opposite pair, scaled by the node size, so every lattice
            // line is swept only once.
            var vectors = new List<Vector3>();

            foreach (var v in Directions.Vectors) {
                // Skips the zero vector and any vector with no positive component, such as
                // (-1,0,0) or (0,-1,-1).
                if (v == Vector3Int.zero || v.Max() <= 0) {
                    continue;
                }

                var dir = v.ToVector3().Mul(CellGraph.NodeSize);
                // (1,-1,0) and (-1,1,0) both have a positive component and pass the filter above.
                // Whichever comes later is dropped here because its negation is already in the
                // list. The comparison uses a small tolerance because the vectors are scaled
                // floats.
                if (vectors.Any(v => Utl.Equals(-v, dir, 1e-05f))) continue;
                vectors.Add(dir);
            }

            return vectors;
        }

        /// <summary>
        /// Turns a world-space primary direction back into an index step by dividing by the cell
        /// size per component and rounding. For example, (0.5, 0, -0.25) with cell size (0.5, 0.5,
        /// 0.25) gives (1, 0, -1).
        /// </summary>
        private static Vector3Int GetPrimaryDirectionInt(Vector3 dir, Vector3 cellSize) {
            return dir.Div(cellSize).RoundToInt();
        }

        /// <summary>
        /// A lattice line through cell centres, used as a dictionary key. Equality compares the
        /// exact origin and direction, so keys match only when they are built by the same canonical
        /// steps.
        /// </summary>
        private readonly struct SweepLine {
            public readonly Vector3 Origin;
            public readonly Vector3 Direction;

            public Vector3 Destination => Origin + Direction;

            public SweepLine(Vector3 origin, Vector3 direction, Vector3 cellSize) {
                // Snaps the origin down to a cell boundary and moves it to that cell's centre, so
                // all points inside one cell give the same origin.
                Origin = origin.FloorToMultiple(cellSize) + cellSize * 0.5f;
                // Direction is also snapped to cell multiples. Primary directions are already
                // whole steps, such as one node size along an axis.
                Direction = direction.FloorToMultiple(cellSize);
            }

            public override bool Equals(object other) {
                if (other is not SweepLine otherLine) {
                    return false;
                }

                return Origin.Equals(otherLine.Origin) && Direction.Equals(otherLine.Direction);
            }

            public override int GetHashCode() {
                return Global.CombineHashCodes(Origin.GetHashCode(), Direction.GetHashCode());
            }

            /// <summary>
            /// Gets the canonical variant of sweep line.
            /// This line is stored in the dictionary so that its neighbors do not overlap.
            /// </summary>
            /// <param name="origin">The origin.</param>
            /// <param name="direction">The direction.</param>
            /// <param name="cellSize">Cell size.</param>
            /// <returns>A new sweep line.</returns>
            public static SweepLine GetCanonical(Vector3 origin, Vector3 direction, Vector3 cellSize) {
                // Make sure direction is positive
                if (direction.Max() <= 0) {
                    // A direction with no positive component is flipped, so d and -d give the same
                    // key.
                    direction = -direction;
                }
                
                // Find the last dimension along which the direction is positive.
                // Line's origin will be moved along this dimension to cover this side of the tile.
                var minDim = -1;
                // Picks the highest axis index with a positive component. For example, (1,0,1)
                // gives 2 and (1,-1,0) gives 0.
                for (var i = 0; i < 3; i++) {
                    if (direction[i] > 1e-05f) {
                        minDim = i;
                    }
                }

                var line = new Line(origin, origin + direction);
                // Slides the origin along the line to where the chosen coordinate equals half a
                // cell. For example, with direction (0,0,1) and node size 1, origin (2.5,0.5,7.5)
                // moves to (2.5,0.5,0.5). Every cell in that column therefore yields the same key.
                line.IntersectionWithCoordinatePlane(minDim, cellSize[minDim] / 2, out var dist);

                origin = line.GetPoint(dist);
                var destinationUnalignedLine = new Line(origin, origin + direction);

                return new SweepLine(origin, direction, cellSize);
            }

            /// <summary>
            /// Signed distance along the line: the length of p - Origin, negated when p lies behind
            /// Origin relative to Direction. For example, with Origin z=0.5, Direction +z and p at
            /// z=-1.5, the result is -2. All interval positions on a line are measured in this
            /// unit.
            /// </summary>
            public float GetDistanceFromOrigin(Vector3 p) {
                var dist = p - Origin;
                var l = dist.magnitude;
                if (Vector3.Dot(dist, Direction) < 0) {
                    l = -l;
                }

                return l;
            }

            /// <summary>
            /// The resulting min and max distances scale Direction, not a unit vector, so the
            /// endpoints are where the line enters and leaves the box.
            /// </summary>
            public Line GetLineInBounds(AABB boundsAABB) {
                boundsAABB.IntersectLine(Origin, Destination, out var minDist, out var maxDist);
                return new Line(Origin + minDist * Direction, Origin + maxDist * Direction);
            }
        }

        /// <summary>
        /// Copies what the interval logic needs out of a cast hit. ColliderSize is the diagonal of
        /// the collider's bounds and is used as the farthest an exit can be from its entry.
        /// </summary>
        private readonly struct SweepCastResult {
            public readonly Collider Collider;
            public readonly float Distance;
            public readonly float ColliderSize;

            public SweepCastResult(CastResult castResult) {
                Collider = castResult.Collider;
                Distance = castResult.Distance;
                // Reading Collider.bounds uses the Unity API, which is why these are built while
                // the casts run on the main thread.
                ColliderSize = castResult.Collider.bounds.size.magnitude;
            }
        }

        /// <summary>
        /// Defines collider overlap on a certain line.
        /// </summary>
        private class OverlapInterval : IComparable<OverlapInterval> {
            public Collider Collider;
            public float StartDist;
            public float EndDist;

            /// <summary>
            /// Sorting by start alone is what BinarySearch in ProcessBackwardCast uses. Equal
            /// starts compare as equal.
            /// </summary>
            public int CompareTo(OverlapInterval other) {
                return StartDist.CompareTo(other.StartDist);
            }
        }

        /// <summary>
        /// Per-line working state. The two casts are filled on the main thread, turned into
        /// Intervals by SweepAllLines, and then released.
        /// </summary>
        private class SweepLineData {
            public SweepLine SweepLine;
            public Line LineInBounds;

            public IntervalSet Intervals;
            public IEnumerable<SweepCastResult> ForwardCast;
            public IEnumerable<SweepCastResult> BackwardCast;

            public SweepLineData(SweepLine sweepLine, AABB bounds) {
                SweepLine = sweepLine;
                LineInBounds = sweepLine.GetLineInBounds(bounds);
            }

            /// <summary>
            /// Each closed overlap becomes one interval in signed-distance units from the line's
            /// origin. Any ends still left as NaN must have been closed before this runs.
            /// </summary>
            public void SetIntervals(List<OverlapInterval> overlaps) {
                Intervals = new IntervalSet();
                foreach (var o in overlaps) {
                    Intervals.Add(new Interval(o.StartDist, o.EndDist));
                }
            }
        }

        /// <summary>
        /// Collects the sweep lines passing through the cells on the faces of the given bounds.
        /// </summary>
        /// <param name="boundsInt">The bounds.</param>
        /// <param name="lineAABB">The line AABB.</param>
        /// <returns>Dictionary&lt;SweepLine, SweepLineData&gt;.</returns>
        private Dictionary<SweepLine, SweepLineData> GetAllSweepLines(BoundsInt boundsInt, AABB lineAABB) {
            // Collects every lattice line, in every primary direction, that passes through a cell
            // on one of the six faces of boundsInt. Any line crossing the box leaves it through a
            // face cell, and all cells on a line share one canonical key, so this covers every
            // line in the region.
            var sweepLines = new Dictionary<SweepLine, SweepLineData>();
            using (new UnityTimingScope("Calculate all sweep lines")) {
                // For each axis, only the two faces at its minimum and maximum index are visited.
                // The other two axes range over their whole inclusive extent.
                for (var majorDim = 0; majorDim < 3; majorDim++) {
                    var minorDim1 = (majorDim + 1) % 3;
                    var minorDim2 = (majorDim + 2) % 3;
                    var majorDimMin = boundsInt.min[majorDim];
                    var majorDimMax = boundsInt.max[majorDim];
                    var minorDim1Min = boundsInt.min[minorDim1];
                    var minorDim1Max = boundsInt.max[minorDim1];
                    var minorDim2Min = boundsInt.min[minorDim2];
                    var minorDim2Max = boundsInt.max[minorDim2];
                    // Copies the loop variable into a local, so each lambda reads the axis of its
                    // own pass.
                    var dim = majorDim;

                    Parallel.For(minorDim1Min, minorDim1Max + 1,
                        minorCoord1 => {
                            for (var minorCoord2 = minorDim2Min; minorCoord2 <= minorDim2Max; minorCoord2++) {
                                var xyz = new Vector3Int();
                                xyz[minorDim1] = minorCoord1;
                                xyz[minorDim2] = minorCoord2;

                                xyz[dim] = majorDimMin;
                                AddSweepLinesThroughIndices(sweepLines, xyz, lineAABB);

                                xyz[dim] = majorDimMax;
                                AddSweepLinesThroughIndices(sweepLines, xyz, lineAABB);
                            }
                        });
                }
            }
            
            return sweepLines;
        }

        private void AddSweepLinesThroughIndices(Dictionary<SweepLine, SweepLineData> sweepLines, Vector3Int originInd,
            AABB lineAABB) {
            var origin = CellGraph.Nodes.Coordinates(originInd);

            foreach (var dir in PrimaryDirections) {
                var key = SweepLine.GetCanonical(origin, dir, CellGraph.NodeSize);
                
                var value = new SweepLineData(key, lineAABB);
                
                // The dictionary is shared across parallel iterations, so writes are locked. A
                // line reached from several face cells has an equal key, and its entry is simply
                // overwritten with equivalent data.
                lock(sweepLines) sweepLines[key] = value;
            }
        }

        /// <summary>
        /// Turns each forward hit, in cast order, into an overlap that starts at the entry point's
        /// signed distance and has no end yet (NaN). Because the hits are ordered by distance, the
        /// list stays sorted by start for the backward pass.
        /// </summary>
        private void ProcessForwardCast(SweepLine sweepLine, Line line, List<OverlapInterval> overlaps, IEnumerable<SweepCastResult> castResults) {
            var dist0 = sweepLine.GetDistanceFromOrigin(line.p0);
            var dist1 = sweepLine.GetDistanceFromOrigin(line.p1);
            overlaps.AddRange(from result in castResults
                let posCurrCast = sweepLine.GetDistanceFromOrigin(line.GetPointAtDistance(result.Distance))
                select new OverlapInterval {Collider = result.Collider, StartDist = posCurrCast, EndDist = float.NaN});
        }

        private void ProcessBackwardCast(SweepLine sweepLine, Line line, List<OverlapInterval> overlaps, IEnumerable<SweepCastResult> castResults) {
            // Iterate casts backwards to build and add intervals in-place.
            // _____
            // | |___|
            // |---x---- -->-- x --->- 
            // |_____| line

            var dist0 = sweepLine.GetDistanceFromOrigin(line.p0);
            // The backward cast runs from p1 to p0, so each hit distance is measured from p1 and
            // is converted to a distance from p0 before taking the signed position.
            var dist1 = sweepLine.GetDistanceFromOrigin(line.p1);
            var lineLen = line.length;
            // Reused only as a search key for BinarySearch; it is never inserted into the list.
            var overlap = new OverlapInterval();

            foreach (var res in castResults) {
                var distCurrCast = sweepLine.GetDistanceFromOrigin(line.GetPointAtDistance(lineLen - res.Distance));
                // Searching just past the exit gives the first overlap starting after it. The scan
                // below walks back from there toward earlier entries.
                overlap.StartDist = distCurrCast + 1e-05f;
                var index = overlaps.BinarySearch(overlap);
                if (index < 0) {
                    index = ~index;
                }
                
                // An entry of the same collider cannot lie farther back than its bounds diagonal.
                // For example, an exit at 12 with size 3 stops the scan at entries starting before
                // 9.
                var lastPossibleForMatching = distCurrCast - res.ColliderSize;
                
                var foundExisting = false;
                // Starting at Count - 1 when the search points past the end keeps the index valid,
                // including on an empty list, where the loop does not run.
                for (var i = Mathf.Min(index, overlaps.Count - 1); i >= 0; i--) {
                    var existingOverlap = overlaps[i];
                    
                    // Extend the existing overlap to containing this point if it is from the same collider.
                    if (existingOverlap.Collider == res.Collider && existingOverlap.EndDist.IsNaN()) {
                        existingOverlap.EndDist = distCurrCast;
                        foundExisting = true;
                        break;
                    }

                    // Stop once overlaps start before the current collider could reach.
                    if (existingOverlap.StartDist < lastPossibleForMatching) {
                        break;
                    }
                }

                // An exit with no matching entry happens when the line starts inside the collider.
                // It becomes a very short interval ending at the exit, with its start clamped so
                // it is never before the line's start.
                if (!foundExisting) {
                    var newOverlap = new OverlapInterval {
                        Collider = res.Collider,
                        StartDist = Mathf.Max(distCurrCast - 1e-05f, dist0),
                        EndDist = distCurrCast,
                    };
                    // Inserting at the binary-search position keeps the list sorted for the
                    // remaining exits.
                    index = overlaps.BinarySearch(newOverlap);
                    if (index < 0) {
                        index = ~index;
                    }
                    overlaps.Insert(index, newOverlap);
                }
            }
            
            // Entries that never got an exit are closed as very short intervals, capped at the
            // line's end, so no NaN end reaches the IntervalSet.
            foreach (var o in overlaps) {
                if (o.EndDist.IsNaN()) {
                    // For example, an entry at 4.0 on a line ending at 10 closes to about 4.00001.
                    // An entry exactly at the line's end keeps an empty interval at its start.
                    o.EndDist = Mathf.Max(o.StartDist, Mathf.Min(o.StartDist + 1e-05f, dist1));
                }
            }
        }

        /// <summary>
        /// ToList evaluates the hits now, so the stored results do not read cast.Results again
        /// after the next Cast call, and the collider bounds are read on the main thread.
        /// </summary>
        private static IEnumerable<SweepCastResult> CastResultsToSweepResults(IEnumerable<CastResult> results) {
            return results.Select(r => new SweepCastResult(r)).ToList();
        }

        /// <summary>
        /// Runs on the main thread as a coroutine, casting every line once in each direction and
        /// yielding a frame whenever the time slice is used up.
        /// </summary>
        private IEnumerator<NextUpdate> SetSweepLineCastResults(
            Dictionary<SweepLine, SweepLineData> sweepLines,
            PhysicsCast cast,
            float timeSlice) {
            using (var scope = new UnityTimingScope("Cell graph sphere casts")) {
                var elapsed = new Stopwatch();
                elapsed.Start();
                // Seconds are converted to TimeSpan ticks at 10,000,000 per second, so 0.004 gives
                // 40,000 ticks, which is 4 ms. An infinite slice becomes TimeSpan.MaxValue and
                // never yields.
                var slice = float.IsPositiveInfinity(timeSlice) ? TimeSpan.MaxValue : new TimeSpan((long) (timeSlice * 1e7f));
                var frameStart = TimingScheduler.CurrentScheduler.UpdateNumber;
                foreach (var sweepLine in sweepLines.Values) {
                    // The budget is checked before each line, so at least one line's pair of casts
                    // runs every frame, even when one line alone takes longer than the slice.
                    if (elapsed.Elapsed > slice) {
                        scope.Stop();
                        yield return NextUpdate.NextFrame;
                        scope.Start();
                        elapsed.Restart();
                    }

                    // The forward cast reports where the sphere enters colliders along the clipped
                    // line.
                    cast.SetLine(sweepLine.LineInBounds.p0, sweepLine.LineInBounds.p1);
                    cast.Cast();
                    sweepLine.ForwardCast = CastResultsToSweepResults(cast.Results);

                    // Casting the same segment reversed reports the exits, measured from the far
                    // end.
                    cast.SetLine(sweepLine.LineInBounds.p1, sweepLine.LineInBounds.p0);
                    cast.Cast();
                    sweepLine.BackwardCast = CastResultsToSweepResults(cast.Results);
                }
                
                Diag.LogMessage($"Sphere casts took {TimingScheduler.CurrentScheduler.UpdateNumber - frameStart} frames");    
            }
        }

        
        /// <summary>
        /// Each line is independent, so lines are processed in parallel, each with its own overlap
        /// list.
        /// </summary>
        private void SweepAllLines(Dictionary<SweepLine, SweepLineData> sweepLines) {
            using (new UnityTimingScope("Cell graph sweep line processing")) {
                Parallel.ForEach(sweepLines.Values, lineData => {
                    var overlaps = new List<OverlapInterval>();
                    // Forward must come first, because the backward pass closes the open entries
                    // that the forward pass created.
                    ProcessForwardCast(lineData.SweepLine, lineData.LineInBounds, overlaps, lineData.ForwardCast);
                    ProcessBackwardCast(lineData.SweepLine, lineData.LineInBounds, overlaps, lineData.BackwardCast);
                    lineData.SetIntervals(overlaps);
                    // The raw hits are dropped once intervals exist, so only the interval sets
                    // stay in memory.
                    lineData.ForwardCast = null;
                    lineData.BackwardCast = null;
                });
            }
        }

        /// <summary>
        /// Draws each blocked interval in red for 60 seconds, but only when generation rays are
        /// enabled in the graph context.
        /// </summary>
        private void DebugDrawSweepLines(Dictionary<SweepLine, SweepLineData> sweepLines, AABB aabb) {
            if (!CellGraph.CtxCellGraph.GenerationRays) {
                return;
            }

            foreach (var sweepLineData in sweepLines.Values) {
                var sweepLine = sweepLineData.SweepLine;
                var intervalSet = sweepLineData.Intervals;
                
                aabb.IntersectLine(sweepLine.Origin, sweepLine.Destination, out var minDist, out var maxDist);
                var dir = sweepLine.Direction.normalized;

                var minologo = sweepLine.GetDistanceFromOrigin(sweepLineData.LineInBounds.p0);
                var maxologo = sweepLine.GetDistanceFromOrigin(sweepLineData.LineInBounds.p1);

                foreach (var interval in intervalSet.Intervals)
                {
                    // Interval bounds are signed distances from Origin, so they map back to world
                    // points along the normalised direction.
                    var p0 = sweepLine.Origin + interval.Min * dir;
                    var p1 = sweepLine.Origin + interval.Max * dir;
                    DbgUtil.DrawLine(CellGraph.CtxCellGraph, p0, p1, Color.red, 60f, CellGraph.CtxCellGraph.DepthTest);
                }
            }
        }

        /// <summary>
        /// Creates the necessary cells.
        /// </summary>
        /// <param name="boundsInt">The bounds.</param>
        /// <param name="sweepLines">The sweep lines.</param>
        private void CreateCells(BoundsInt boundsInt, Dictionary<SweepLine, SweepLineData> sweepLines) {
            // Cells are created along z lines. This equals the scaled z primary direction, so the
            // canonical key matches one made by GetAllSweepLines.
            var dir = new Vector3(0, 0, CellGraph.NodeSize.z);

            Parallel.For(boundsInt.xMin, boundsInt.xMax + 1, x => {
                for (var y = boundsInt.yMin; y <= boundsInt.yMax; y++) {
                    var ind = new Vector3Int(x, y, boundsInt.zMin);
                    var origin = CellGraph.Nodes.Coordinates(ind);

                    // Canonicalises the column's starting cell, which gives the same key that was
                    // stored for that z line from a face cell of the adjacency box.
                    var sweepLine = SweepLine.GetCanonical(origin, dir, CellGraph.NodeSize);
                    
                    var intervals = sweepLines[sweepLine].Intervals;
                    // The parameter t is measured in units of Direction, so multiplying by its
                    // length gives the cell centre's signed distance along the line.
                    Line.ClosestPoint(sweepLine.Origin, sweepLine.Destination, origin, out var t);
                    var dist = t * sweepLine.Direction.magnitude;
                    
                    // Both the distance and the world position advance by one node in z, so each
                    // test is made at a cell centre.
                    for (var z = boundsInt.zMin; z <= boundsInt.zMax; z++) {
                        ind.z = z;
                        
                        // A cell exists only where its centre lies outside every blocked interval.
                        // It starts with all of the builder's areas, which BuildCellAreas narrows
                        // later.
                        if (!intervals.Intersects(dist)) {
                            var cell = new CellNode(origin, new NodeAreas(NavAreas.AreaMask));
                            CellGraph.AddNode(cell);
                        }

                        dist += CellGraph.NodeSize.z;
                        origin.z += CellGraph.NodeSize.z;
                    }
                }
            });
        }
        
        /// <summary>
        /// Decides whether the segment between two cell centres along one line is unblocked, then
        /// sets the flag on this cell and, when the neighbour exists, the opposite flag on the
        /// neighbour.
        /// </summary>
        private void CheckAndSetCellFreeDirection(CellNode cell, Vector3Int otherCellInd, BoundsInt boundsInt, bool borderCell,
            Vector3Int dirInd, SweepLine sweepLine, Dictionary<SweepLine, SweepLineData> sweepLines) {
            CellNode otherCell;
            var containsClosed = boundsInt.ContainsClosed(otherCellInd);

            // On the graph border, a neighbour outside boundsInt is treated as virtual, one step
            // away. A neighbour inside the box that has no cell leaves the flags untouched.
            if (borderCell) {
                if (containsClosed) {
                    otherCell = (CellNode)CellGraph.Nodes[otherCellInd];
                    if (otherCell == null) {
                        return;
                    }
                }
                else {
                    otherCell = null;
                }
            }
            else {
                // Away from the border, a neighbour outside the box is skipped. An in-box
                // neighbour that has no cell still reaches the end and gets the flag set to not
                // free.
                if (!containsClosed) {
                    return;
                }

                otherCell = (CellNode)CellGraph.Nodes[otherCellInd];
            }

            // Stays false when there is no neighbour cell and the cell is not on the border.
            var free = false;
            if (otherCell != null || borderCell) {
                var distanceToCell = sweepLine.GetDistanceFromOrigin(cell.Center);
                // For a virtual neighbour, its centre is one node step in dirInd from this cell.
                var otherCenter = otherCell?.Center ?? cell.Center + dirInd.ToVector3().Mul(CellGraph.NodeSize);
                var distanceToOtherCell = sweepLine.GetDistanceFromOrigin(otherCenter);
                var lineIntervals = sweepLines[sweepLine].Intervals;
            
                if (distanceToCell > distanceToOtherCell) {
                    // Interval tests need min ≤ max, but the direction may point backward along
                    // the canonical line, so the ends are swapped when needed.
                    Global.Swap(ref distanceToCell, ref distanceToOtherCell);
                }
                free = !lineIntervals.Intersects(new Interval(distanceToCell, distanceToOtherCell));

                if (otherCell != null) {
                    var ind2 = Directions.Vector2Index(dirInd * -1);
                    otherCell.SetDirectionFree(ind2, free);
                }
            }
            
            var ind1 = Directions.Vector2Index(dirInd);
            cell.SetDirectionFree(ind1, free);
        }

        /// <summary>
        /// Updates the free directions of every cell in the adjacency box, one primary direction at
        /// a time. The opposite direction is set by the neighbour's own forward check.
        /// </summary>
        private void SetCellFreeDirections(BoundsInt boundsInt, Dictionary<SweepLine, SweepLineData> sweepLines) {
            Parallel.For(boundsInt.xMin, boundsInt.xMax + 1, x => {
                for (var y = boundsInt.yMin; y <= boundsInt.yMax; y++) {
                    for (var z = boundsInt.zMin; z <= boundsInt.zMax; z++) {
                        var ind = new Vector3Int(x, y, z);
                        var cell = (CellNode)CellGraph.Nodes[ind];

                        if (cell != null) {
                            // Border cells of the whole graph also check the reverse direction,
                            // because the neighbour that would set it may lie outside the box.
                            var onBorder = CellGraph.BoundsInt.OnBorder(ind);
                            foreach (var dir in PrimaryDirections) {
                                // Both directions of a pair use the same canonical line, since
                                // canonicalisation ignores the sign of the direction.
                                var sweepLine = SweepLine.GetCanonical(cell.Center, dir, CellGraph.NodeSize);
                                var primaryDir = GetPrimaryDirectionInt(dir, CellGraph.NodeSize);
                                CheckAndSetCellFreeDirection(cell, ind + primaryDir, boundsInt, onBorder, primaryDir, sweepLine, sweepLines);
                                if (onBorder) {
                                    var oppositePrimaryDir = primaryDir * -1;
                                    CheckAndSetCellFreeDirection(cell, ind + oppositePrimaryDir, boundsInt, onBorder, oppositePrimaryDir, sweepLine, sweepLines);
                                }
                            }
                        }
                    }
                }
            });
        }
        
        /// <summary>
        /// True when the offset, in cells, lies inside an upright cylinder: between 0 and the
        /// agent's height, and within its radius. For example, node size 0.5, radius 0.6 and offset
        /// (1,0,1) give 0.25 + 0.25 = 0.5 &gt; 0.36, so the offset is outside.
        /// </summary>
        private bool PosInAgentVolume(NavSettings settings, Vector3Int relativeInd) {
            var pos = relativeInd.ToVector3().Mul(CellGraph.NodeSize);
            if (pos.y < 0 || pos.y > settings.AgentHeight) {
                return false;
            }

            if (pos.x.Sqr() + pos.z.Sqr() > settings.AgentRadius.Sqr()) {
                return false;
            }

            return true;
        }

        private BoundsInt GetAgentBoundsAt(NavSettings settings, Vector3Int posInd) {
            // Counts how many whole cells the radius and height span. For example, radius 0.6 and
            // height 2 with node size 0.5 give (1,4,1). At position (10,3,10) the box runs from
            // (9,3,9) to (11,7,11), starting at the agent's feet.
            var halfAgentInd = new Vector3(settings.AgentRadius, settings.AgentHeight, settings.AgentRadius).Div(CellGraph.NodeSize).FloorToInt();
            var minInd = posInd - halfAgentInd.SetY(0);
            var maxInd = posInd + halfAgentInd;
            
            return Utl.MinMaxBounds(minInd, maxInd);
        }

        /// <summary>
        /// True only if the agent's box fits inside the graph and every cell inside the cylinder
        /// exists with all its positive primary directions free toward neighbours that are also in
        /// the box.
        /// </summary>
        private bool HasSpaceAt(NavSettings settings, Vector3Int posInd) {
            var boundsInt = GetAgentBoundsAt(settings, posInd);

            // An agent box that reaches outside the graph never counts as having space.
            if (!CellGraph.BoundsInt.Contains(boundsInt)) {
                return false;
            }
                
            for (var x = boundsInt.xMin; x <= boundsInt.xMax; x++) {
                for (var y = boundsInt.yMin; y <= boundsInt.yMax; y++) {
                    for (var z = boundsInt.zMin; z <= boundsInt.zMax; z++) {
                        var ind = new Vector3Int(x, y, z);
                        
                        // Cells in the box corners, outside the cylinder, are ignored.
                        if (!PosInAgentVolume(settings, ind - posInd)) {
                            continue;
                        }
                        
                        var cell = (CellNode)CellGraph.Nodes[ind];
                        if (cell == null) {
                            return false;
                        }
                    
                        foreach (var dir in PrimaryDirections) {
                            var primaryDir = GetPrimaryDirectionInt(dir, CellGraph.NodeSize);
                            var adjacentInd = ind + primaryDir;
                            if (boundsInt.ContainsClosed(adjacentInd)) {
                                var ind1 = Directions.Vector2Index(primaryDir);
                                
                                var free = cell.IsDirectionFree(ind1);

                                if (!free) {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// True only if every cell in the agent's full box, not just the cylinder, exists and is
        /// free in dirInd. A missing cell blocks the move.
        /// </summary>
        private bool CanMoveInDirection(NavSettings settings, Vector3Int posInd, Vector3Int dirInd) {
            var boundsInt = GetAgentBoundsAt(settings, posInd);
            var ind1 = Directions.Vector2Index(dirInd);
            for (var x = boundsInt.xMin; x <= boundsInt.xMax; x++) {
                for (var y = boundsInt.yMin; y <= boundsInt.yMax; y++) {
                    for (var z = boundsInt.zMin; z <= boundsInt.zMax; z++) {
                        var ind = new Vector3Int(x, y, z);
                            var node = (CellNode)CellGraph.Nodes[ind];
                        var free = node?.IsDirectionFree(ind1) ?? false;
                        if (!free) {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the cell areas.
        /// </summary>
        /// <param name="boundsInt">The bounds.</param>
        private void BuildCellAreas(BoundsInt boundsInt) {
            // Gives each cell the union of the walkable areas of the agent profiles that fit
            // there, limited to the builder's areas. A cell where no profile fits gets
            // NodeAreas.None.
            Parallel.For(boundsInt.xMin, boundsInt.xMax + 1, x => {
                for (var y = boundsInt.yMin; y <= boundsInt.yMax; y++) {
                    for (var z = boundsInt.zMin; z <= boundsInt.zMax; z++) {
                        var ind = new Vector3Int(x, y, z);
                        var cell = (CellNode)CellGraph.Nodes[ind];

                        if (cell != null) {
                            var areas = NodeAreas.None;
                            foreach (var navWalkability in NavMeshMap.AgentWalkability) {
                                if (NavAreas.Intersects(navWalkability.WalkableNavArea) && HasSpaceAt(navWalkability.AgentNavSettings, ind)) {
                                    areas.AreaMask |= navWalkability.WalkableNavArea.AreaMask & NavAreas.AreaMask;
                                }
                            }

                            // Both original and surface areas start equal. Adjacency is built from
                            // the original areas.
                            cell.SetOriginalAreas(areas);
                            cell.SetSurfaceAreas(areas);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Links each walkable cell to neighbours inside boundsInt that share an area. Each pair is
        /// visited from both ends, and each visit adds its own link.
        /// </summary>
        private void BuildCellAdjacency(BoundsInt boundsInt) {
            Parallel.For(boundsInt.xMin, boundsInt.xMax + 1, x => {
                for (var y = boundsInt.yMin; y <= boundsInt.yMax; y++) {
                    for (var z = boundsInt.zMin; z <= boundsInt.zMax; z++) {
                        var ind = new Vector3Int(x, y, z);
                        var cell = (CellNode)CellGraph.Nodes[ind];
                        if (cell == null || cell.OriginalAreas == NodeAreas.None) continue;
                        
                        // Tries all 27 direction indices except 13.
                        for (var i = 0; i < 27; i++) {
                            if (i == 13) continue;
                            var dirInd = Directions.Index2Vector(i);
                            var otherInd = ind + dirInd;
                            if (!boundsInt.ContainsClosed(otherInd)) continue;

                            var otherCell = (CellNode)CellGraph.Nodes[otherInd];
                            // Neighbours with no cell, or with no area in common, cannot be
                            // linked.
                            if (otherCell == null || !otherCell.OriginalAreas.Intersects(cell.OriginalAreas)) continue;
                            
                            var linkAreas = NodeAreas.None;
                            
                            foreach (var nm in NavMeshMap.AgentWalkability) {
                                // Per profile, the area both cells and the profile share. A link
                                // carries an area only if that profile's agent can move in this
                                // direction.
                                var nmArea = new NodeAreas(nm.WalkableNavArea.AreaMask & cell.OriginalAreas.AreaMask & otherCell.OriginalAreas.AreaMask);
                                if (nmArea == NodeAreas.None) continue;
                                if (!CanMoveInDirection(nm.AgentNavSettings, ind, dirInd)) {
                                    continue;
                                }
                                
                                linkAreas.AreaMask |= nmArea.AreaMask;
                            }

                            if (linkAreas != NodeAreas.None) {
                                var link = new NodeLink(cell, otherCell, linkAreas);
                                // Adding to the graph from parallel iterations is done under the
                                // graph's lock.
                                lock(CellGraph) CellGraph.AddLink(link);
                            }
                        }
                    }
                }
            });
        }
    }

    [CreateAssetMenu(fileName = "CellGraphBuilderDef", menuName = "Defs/Levels/Nav/CellGraphBuilderDef")]
    public class CellGraphBuilderDef : NodeGraphBuilderDef
    {
        /// <summary>
        /// The default radius ratio of 0.75 makes the cast sphere three quarters of half the
        /// smallest node size.
        /// </summary>
        public float CellCastRadiusRatio = 0.75f;

        /// <summary>
        /// Tells the scene data system that this builder records and replays
        /// CellGraphBuilderSceneData.
        /// </summary>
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

        /// <summary>
        /// Replays recorded cells, moving each centre from the pose it was recorded in to the
        /// current position and rotation. Every node gets the builder's full area mask, and its
        /// free directions are copied as recorded.
        /// </summary>
        public override void AddToBuilder(NodeGraphBuilder builder, Vector3 position, Quaternion rotation)
        {
            Matrix4x4 mat = GetRecordedToCurrentMatrix(position, rotation);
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

        /// <summary>
        /// Stores the centre and free directions of every node in the graph's whole AABB.
        /// Cast&lt;CellNode&gt; throws if any node there is of another type.
        /// </summary>
        public override void RecordFromBuilder(NodeGraphBuilder builder, Vector3 position, Quaternion rotation,
            AABB referenceAABB)
        {
            base.RecordFromBuilder(builder, position, rotation, referenceAABB);

            CellNodes = builder.NodeGraph.GetNodes(builder.NodeGraph.AABB).Cast<CellNode>().Select(c => new CellNodeData()
            {
                Center = c.Center,
                FreeDirections = c.FreeDirections
            }).ToList();
        }
    }

    /// <summary>
    /// Asset wrapper that exposes the recorded cell data through the generic SceneData property.
    /// </summary>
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
                // The direct cast throws for any other SceneData type. A null value is stored as
                // null.
                CellGraphBuilderSceneData = (CellGraphBuilderSceneData) value;
            }
        }
    }
}
