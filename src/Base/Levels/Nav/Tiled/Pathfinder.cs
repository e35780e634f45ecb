/*
 * Finds paths over a graph that is given only through callbacks: neighbour lists, step distances
 * and a heuristic. A* and Dijkstra each keep their own frontier heap and their own map from node
 * to NodeInfo. Each NodeInfo records the distance from the start and a link to the predecessor's
 * NodeInfo. A search method fills this state, and BacktracePath then follows the links back from
 * an end node to build a path. The Dijkstra state survives between calls, so a later flood from
 * the same origin carries on where the last one stopped. SetCallbacks must run before any search,
 * because the callbacks are called without null checks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Base.Collections;

namespace Base.Levels.Nav.Tiled {
    public class Pathfinder<TNode> where TNode : IEquatable<TNode> {
        /// <summary>
        /// Heap entry. Score is the distance from the start plus the heuristic, and the same node
        /// can appear in several entries.
        /// </summary>
        private struct NodeWithScore {
            public TNode Node;
            public float Score;
        }

        public struct PathElement {
            public TNode Node;
            public float CumulativeDistance;
        }

        /// <summary>
        /// A reference type, so UpdateQuery changes an entry in place, and every CameFromNodeInfo
        /// link that points to it sees the new distance and predecessor.
        /// </summary>
        public class NodeInfo {
            public TNode Node;
            public NodeInfo CameFromNodeInfo;
            public float DistanceToStart;
        }

        /// <summary>
        /// Separate state per algorithm, so an A* query does not wipe a Dijkstra flood that a later
        /// call may reuse.
        /// </summary>
        private readonly MinHeap<NodeWithScore> _frontierDijkstra;
        private readonly Dictionary<TNode, NodeInfo> _visitedNodeInfosDijkstra;
        private readonly MinHeap<NodeWithScore> _frontierAStar;
        private readonly Dictionary<TNode, NodeInfo> _visitedNodeInfosAStar;

        public delegate IEnumerable<TNode> NeighboursCallback(TNode pos);

        public delegate float DistanceCallback(TNode from, TNode to);

        public delegate bool FloodConditionCallback(TNode origin, TNode pos, float distanceToOrigin);

        private NeighboursCallback _fnNeighbours;
        private DistanceCallback _fnNeighbourDistance;
        private DistanceCallback _fnHeuristicDistance;

        public Pathfinder() {
            // Both heaps order entries by Score alone; ties between equal scores are left to the
            // heap.
            _frontierDijkstra = new MinHeap<NodeWithScore>(Comparer<NodeWithScore>.Create((a, b) => a.Score.CompareTo(b.Score)));
            _visitedNodeInfosDijkstra = new Dictionary<TNode, NodeInfo>();

            _frontierAStar = new MinHeap<NodeWithScore>(Comparer<NodeWithScore>.Create((a, b) => a.Score.CompareTo(b.Score)));
            _visitedNodeInfosAStar = new Dictionary<TNode, NodeInfo>();
        }

        /// <summary>
        /// Any argument left out becomes null and replaces a callback set earlier.
        /// </summary>
        public void SetCallbacks(NeighboursCallback fnNeighbours = null, DistanceCallback fnNeighbourDistance = null, DistanceCallback fnHeuristicDistance = null) {
            _fnNeighbours = fnNeighbours;
            _fnNeighbourDistance = fnNeighbourDistance;
            _fnHeuristicDistance = fnHeuristicDistance;
        }

        /// <summary>
        /// Returns the live map, not a copy; the next Dijkstra query clears or extends it.
        /// </summary>
        public Dictionary<TNode, NodeInfo> GetVisitedNodeInfos_Dijkstra() {
            return _visitedNodeInfosDijkstra;
        }

        public Dictionary<TNode, NodeInfo> GetVisitedNodeInfos_AStar() {
            return _visitedNodeInfosAStar;
        }

        /// <summary>
        /// Drops both states, so the next flood starts over even from the same origin.
        /// </summary>
        public virtual void Clear() {
            _frontierDijkstra.Clear();
            _visitedNodeInfosDijkstra.Clear();
            _frontierAStar.Clear();
            _visitedNodeInfosAStar.Clear();
        }

        private void InitQuery_Dijkstra(TNode startNode) {
            _frontierDijkstra.Clear();
            // The start's NodeInfo has distance 0 and no predecessor, and BacktracePath stops on
            // it by equality.
            _frontierDijkstra.Push(new NodeWithScore { Node = startNode, Score = 0 });
            _visitedNodeInfosDijkstra.Clear();
            _visitedNodeInfosDijkstra[startNode] = new NodeInfo { Node = startNode };
        }

        private void InitQuery_AStar(TNode startNode, float startNodeHeuristicScore) {
            _frontierAStar.Clear();
            _frontierAStar.Push(new NodeWithScore { Node = startNode, Score = startNodeHeuristicScore });
            _visitedNodeInfosAStar.Clear();
            _visitedNodeInfosAStar[startNode] = new NodeInfo { Node = startNode };
        }

        private void UpdateQuery(TNode currentNode, NodeInfo currentNodeInfo, TNode neighbour, MinHeap<NodeWithScore> frontier, Dictionary<TNode, NodeInfo> visitedNodeInfos, float distanceToStart, float heuristicDistance) {
            bool isVisited;
            NodeInfo newNodeInfo;

            // A node not yet in the map starts at float.MaxValue, so any finite route distance
            // replaces it and sets its predecessor before the node is stored.
            if (!visitedNodeInfos.TryGetValue(neighbour, out newNodeInfo)) {
                newNodeInfo = new NodeInfo {
                    Node = neighbour,
                    DistanceToStart = float.MaxValue
                };
                isVisited = false;
            } else {
                isVisited = true;
            }

            // A node already in the map gets its distance and predecessor changed when the new
            // route is shorter, and a second heap entry is pushed with the new score. The older
            // entry stays in the heap and expands the node again with its current distance.
            if (distanceToStart < newNodeInfo.DistanceToStart) {
                newNodeInfo.Node = neighbour;
                newNodeInfo.CameFromNodeInfo = currentNodeInfo;
                newNodeInfo.DistanceToStart = distanceToStart;
                if (isVisited) {
                    frontier.Push(new NodeWithScore { Node = neighbour, Score = newNodeInfo.DistanceToStart + heuristicDistance });
                }
            }

            // First discovery: the node is stored and pushed once here. The push above only covers
            // nodes that were already stored.
            if (!isVisited) {
                visitedNodeInfos[neighbour] = newNodeInfo;
                frontier.Push(new NodeWithScore { Node = neighbour, Score = newNodeInfo.DistanceToStart + heuristicDistance });
            }
        }

        protected TNode FindPath_AStar(TNode origin, TNode target, List<TNode> goals, FloodConditionCallback floodCondition) {
            // Each A* call starts over, and nothing from an earlier A* query is kept.
            InitQuery_AStar(origin, _fnHeuristicDistance(origin, target));

            // At this point the map holds only the origin, so these checks return at once when the
            // origin is the target or one of the goals.
            if (_visitedNodeInfosAStar.ContainsKey(target)) {
                return target;
            }

            for (int i = 0; i < goals.Count; i++) {
                if (_visitedNodeInfosAStar.ContainsKey(goals[i])) {
                    return goals[i];
                }
            }

            TNode foundNode = default(TNode);

            while (_frontierAStar.Count > 0) {
                var currentNode = _frontierAStar.Pop().Node;
                var currentNodeInfo = _visitedNodeInfosAStar[currentNode];

                foreach (var neighbour in _fnNeighbours(currentNode)) {
                    var d = currentNodeInfo.DistanceToStart + _fnNeighbourDistance(currentNode, neighbour);

                    // floodCondition gets target as its first argument here, while the Dijkstra
                    // floods pass origin.
                    if (floodCondition(target, neighbour, d)) {
                        UpdateQuery(currentNode, currentNodeInfo, neighbour, _frontierAStar, _visitedNodeInfosAStar, d, _fnHeuristicDistance(neighbour, target));
                    }
                }

                // The goal test runs after the popped node's neighbours are expanded, so the
                // goal's neighbours enter the map too. The target ends the search only if it is in
                // goals. If no goal is reached, the heap empties and default(TNode) is returned.
                if (goals.Contains(currentNode)) {
                    foundNode = currentNode;
                    break;
                }
            }

            return foundNode;
        }

        protected TNode FloodDijkstra_ToGoal(TNode origin, List<TNode> goals, FloodConditionCallback floodCondition) {
            NodeInfo _;
            // The old flood is reused when origin is in the map with no predecessor, which holds
            // for the start node of the previous flood; otherwise the state is reset. On reuse,
            // the earlier floodCondition has already shaped the map.
            if (!_visitedNodeInfosDijkstra.TryGetValue(origin, out _) || _.CameFromNodeInfo != null) {
                InitQuery_Dijkstra(origin);
            }

            TNode returnNode = default(TNode);
            // A goal reached by an earlier flood is returned at once, with no further expansion.
            // The first goal in list order wins, not the nearest one.
            for (int i = 0; i < goals.Count; i++) {
                if (_visitedNodeInfosDijkstra.ContainsKey(goals[i])) {
                    returnNode = goals[i];
                    break;
                }
            }

            // returnNode is still default(TNode) here when no goal was already in the map.
            if (Global.IsDefaultValue(returnNode)) {
                // Popping resumes the frontier left by the last call, so repeated calls with new
                // goals spread the same flood further out.
                while (_frontierDijkstra.Count > 0) {
                    var currentNode = _frontierDijkstra.Pop().Node;
                    var currentNodeInfo = _visitedNodeInfosDijkstra[currentNode];

                    foreach (var neighbour in _fnNeighbours(currentNode)) {
                        var d = currentNodeInfo.DistanceToStart + _fnNeighbourDistance(currentNode, neighbour);

                        if (floodCondition(origin, neighbour, d)) {
                            // A heuristic of 0 makes the heap score the plain distance from
                            // origin.
                            UpdateQuery(currentNode, currentNodeInfo, neighbour, _frontierDijkstra, _visitedNodeInfosDijkstra, d, 0);
                        }
                    }

                    if (goals.Contains(currentNode)) {
                        returnNode = currentNode;
                        break;
                    }
                }
            }

            return returnNode;
        }

        protected void FloodDijkstra_WhileConditionIsMet(TNode origin, FloodConditionCallback floodCondition) {
            NodeInfo _;
            if (!_visitedNodeInfosDijkstra.TryGetValue(origin, out _) || _.CameFromNodeInfo != null) {
                InitQuery_Dijkstra(origin);
            }

            // Runs until the heap is empty. A later FloodDijkstra_ToGoal from the same origin then
            // finds nothing left to expand and can only return goals already in the map.
            while (_frontierDijkstra.Count > 0) {
                var currentNode = _frontierDijkstra.Pop().Node;
                var currentNodeInfo = _visitedNodeInfosDijkstra[currentNode];

                foreach (var neighbour in _fnNeighbours(currentNode)) {
                    var d = currentNodeInfo.DistanceToStart + _fnNeighbourDistance(currentNode, neighbour);

                    if (floodCondition(origin, neighbour, d)) {
                        UpdateQuery(currentNode, currentNodeInfo, neighbour, _frontierDijkstra, _visitedNodeInfosDijkstra, d, 0);
                    }
                }
            }
        }

        protected bool BacktracePath(TNode startNode, TNode endNode, List<PathElement> outPath, bool dijkstra) {
            // Reads whichever map the last query of that kind left behind.
            var visitedNodeInfos = dijkstra ? _visitedNodeInfosDijkstra : _visitedNodeInfosAStar;

            outPath.Clear();

            NodeInfo currentNodeInfo;
            if (!visitedNodeInfos.TryGetValue(endNode, out currentNodeInfo)) {
                return false;
            }

            // Guards against a predecessor chain longer than 4096 steps. Adding the 4097th element
            // throws with the start, current and end nodes, plus graph details when both nodes are
            // GraphNode.
            var iter = 0;
            do {
                outPath.Add(new PathElement { 
                    Node = currentNodeInfo.Node, 
                    CumulativeDistance = currentNodeInfo.DistanceToStart 
                });

                iter++;
                if (iter > 4096) {
                    var sb = new StringBuilder();
                    sb.AppendLine("\n\r=========================================================================");
                    sb.AppendLine(string.Format("{0} iterations for a path backtrace is impossible in this game.", iter));
                    sb.AppendLine("StartNode.Pos=" + startNode + " | CurrentNode.Pos=" + currentNodeInfo.Node + " | EndNode.Pos=" + endNode);
                    var startGraphNode = startNode as GraphNode;
                    var currentGraphNode = currentNodeInfo.Node as GraphNode;
                    if (startGraphNode != null && currentGraphNode != null) {
                        sb.AppendLine(string.Format("StartNode.Graph.Version={0} | CurrentNode.Graph.Version={1}", startGraphNode.Graph.Version, currentGraphNode.Graph.Version));
                        sb.AppendLine(string.Format("StartNode.Graph.Equals(CurrentNode.Graph) => {0}", startGraphNode.Graph.Equals(currentGraphNode.Graph)));
                        sb.AppendLine(string.Format("StartNode.Graph.HashCode={0} | CurrentNode.Graph.HashCode={1}", startGraphNode.GetHashCode(), currentGraphNode.GetHashCode()));
                    }
                    sb.AppendLine("=========================================================================");
                    throw new InvalidOperationException(sb.ToString());
                }

                // Elements were added end first, so reversing puts the start at index 0 and the
                // end last.
                if (currentNodeInfo.Node.Equals(startNode)) {
                    outPath.Reverse();

                    return true;
                }

                currentNodeInfo = currentNodeInfo.CameFromNodeInfo;
            } while (currentNodeInfo != null);

            // The chain ended at a node with no predecessor that is not startNode, such as the
            // origin of a different query, so the partial path is dropped.
            outPath.Clear();

            return false;
        }

        /// <summary>
        /// Recomputes each CumulativeDistance with getNodeDistance instead of the search's step
        /// costs. With step distances 1 and 1.5, the path gets 0, 1 and 2.5.
        /// </summary>
        protected bool BacktracePath(TNode startNode, TNode endNode, List<PathElement> outPath, Func<TNode, TNode, float> getNodeDistance, bool dijkstra) {
            if (!BacktracePath(startNode, endNode, outPath, dijkstra)) {
                return false;
            }

            // PathElement is a struct held in a List, so elements are replaced whole rather than
            // changed through the indexer.
            outPath[0] = new PathElement { Node = outPath[0].Node, CumulativeDistance = 0 };

            for (int i = 1; i < outPath.Count; i++) {
                float previousCumulativeDistance = outPath[i - 1].CumulativeDistance;

                TNode previousNode = outPath[i - 1].Node;
                TNode currentNode = outPath[i].Node;

                float currenCumulativeDistance = previousCumulativeDistance + getNodeDistance(previousNode, currentNode);

                outPath[i] = new PathElement {
                    Node = outPath[i].Node,
                    CumulativeDistance = currenCumulativeDistance
                };
            }

            return true;
        }
    }
}
