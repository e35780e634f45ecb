/*
 * Rebuilds the tile navigation graph of a tactical map inside a box, as a coroutine that yields a
 * frame whenever its time slice runs out. Build first removes the nodes in the aligned bounds and
 * the links in a slightly wider box. BuildTiles then casts down an XZ grid to create nodes for
 * each walkability surface, and FilterTileSupport strips areas whose agent footprint is
 * unsupported. BuildAdjacency then links nearby tiles within climb range. One PhysicsCast, created
 * in Init, is reconfigured by every cast, and its filter reads the root that Build stores.
 * Obstacles and links stay deactivated until the rebuild ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Levels.Nav;
using Base.Levels.Nav.Tiled;
using Base.Utils;
using Base.Utils.Dbg;
using Base.Utils.Maths;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using UnityEngine.AI;
using Dbg = Base.Utils.Dbg;

namespace PhoenixPoint.Tactical.Levels.Nav
{
	public class TacTileGraphBuilder : NodeGraphBuilder
	{
		public TacTileGraphBuilderDef TacTileGraphBuilderDef
		{
			get
			{
				return this.Def<TacTileGraphBuilderDef>();
			}
		}

		public TacticalMap TacticalMap
		{
			get
			{
				return (TacticalMap)this.NavMeshMap;
			}
		}

		public override NodeGraph NodeGraph
		{
			get
			{
				return this.TileGraph;
			}
		}

		public TileGraph TileGraph { get; protected set; }

		public Vector2 TileSize
		{
			get
			{
				return this.TileGraph.TileSize;
			}
		}

		public Vector3 NodeSize
		{
			get
			{
				return this.NodeGraph.NodeSize;
			}
		}

		public override void Init(BaseDef def, DefRepository repo)
		{
			base.Init(def, repo);
			this._cast = new PhysicsCast();
			PhysicsCast cast = this._cast;
			cast.LayerMask = (int)UnityLayers.FloorWallsAll;
			// The filter keeps only hits under _root, so casts give meaningful results only after
			// Build has assigned it.
			cast.FilterPredicate = ((CastResult result) => result.Transform.IsChildOf(this._root));
			cast.QueryTrigger = QueryTriggerInteraction.Collide;
		}

		public override void SetMap(NavMeshMap map)
		{
			base.SetMap(map);
			// The check runs after base.SetMap, so the base class has already accepted the map
			// when this throws.
			if (map.NavigableRoot.GetComponent<NavMeshSurface>() != null)
			{
				throw new InvalidOperationException("The map's navigable root still has navmesh components. Update your Navigable from the correct prefab.");
			}
		}

		public override void SetBounds(AABB aabb)
		{
			// The first call creates the graph with the def's node size; later calls only move its
			// bounds.
			if (this.TileGraph == null)
			{
				this.TileGraph = new TileGraph(this.TacticalMap, aabb, this.TacTileGraphBuilderDef.NodeSize);
				return;
			}
			this.TileGraph.SetBounds(aabb);
		}

		public override IEnumerator<NextUpdate> Build(Transform root, AABB aabb, List<NavMeshSceneDataSource> inputSceneData, List<NavMeshSceneData> outputSceneData, float timeSlice = float.PositiveInfinity)
		{
			UnityProfilerScope tacBuildNav = new UnityProfilerScope("TacBuildNav");
			using (tacBuildNav)
			{
				this._root = root;
				Dbg.Diag.LogMessage(string.Format("TileGraph update in bounds [min:{0}, max:{1}]", aabb.Min, aabb.Max), null);
				Stopwatch watch = Stopwatch.StartNew();
				uint startUpdateNumber = TimingScheduler.CurrentScheduler.UpdateNumber;
				TimeSlice slice = new TimeSlice(timeSlice);
				// The bounds are snapped to the node grid and clipped to the graph's own extents
				// before anything is removed.
				aabb = (this.NodeGraph.AlignBounds(aabb).GetIntersection(this.NodeGraph.AABB));
				AABB linkBounds = aabb;
				// The link box grows by one node horizontally and by the largest per-surface tile
				// climb vertically, so links from neighbouring tiles into the rebuilt region are
				// removed and rebuilt too.
				linkBounds.Expand(new Vector3(this.NodeSize.x, this.GetMaxTileClimb(), this.NodeSize.z));
				linkBounds = (linkBounds.GetIntersection(this.NodeGraph.AABB));
				// The links are copied into a list before any of them is removed below.
				List<NodeLink> adjacencyLinks = this.NodeGraph.GetAdjacencyLinks(linkBounds).ToList<NodeLink>();
				this.NodeGraph.ActivateObstacles(false);
				this.NodeGraph.ActivateLinks(false);
				if (slice.IsElapsed)
				{
					tacBuildNav.Stop();
					yield return NextUpdate.NextFrame;
					tacBuildNav.Start();
					slice.Restart();
				}
				this.NodeGraph.RemoveNodes(aabb);
				foreach (NodeLink link in adjacencyLinks)
				{
					this.NodeGraph.RemoveLink(link);
				}
				if (slice.IsElapsed)
				{
					tacBuildNav.Stop();
					yield return NextUpdate.NextFrame;
					tacBuildNav.Start();
					slice.Restart();
				}
				tacBuildNav.Stop();
				// Both nested coroutines run to completion in order, because adjacency needs the
				// tiles that BuildTiles creates.
				yield return Timing.Current.Call(this.BuildTiles(aabb, slice), null);
				yield return Timing.Current.Call(this.BuildAdjacency(linkBounds, slice), null);
				tacBuildNav.Start();
				this.NodeGraph.ActivateLinks(true);
				this.NodeGraph.ActivateObstacles(true);
				watch.Stop();
				// The frame count is the difference between scheduler update numbers taken at the
				// start and at the end.
				uint frameCount = TimingScheduler.CurrentScheduler.UpdateNumber - startUpdateNumber;
				Dbg.Diag.LogMessage(string.Format("Tile graph building took {0}ms and {1} frames", watch.ElapsedMilliseconds, frameCount), null);
			}
			yield break;
		}

		private IEnumerator<NextUpdate> BuildTiles(AABB aabb, TimeSlice slice)
		{
			UnityProfilerScope tacBuildNav_BuildTiles = new UnityProfilerScope("TacBuildNav-BuildTiles");
			using (tacBuildNav_BuildTiles)
			{
				Rect tileRect = Utl.MinMaxRect(TileGraph.To2D(aabb.Min), TileGraph.To2D(aabb.Max));
				List<TacGraphNode> tilesAt = new List<TacGraphNode>(16);
				foreach (Vector3 point in TacticalMap.PointsOnXZGrid(tileRect, aabb.Max.y, null))
				{
					if (slice.IsElapsed)
					{
						tacBuildNav_BuildTiles.Stop();
						yield return NextUpdate.NextFrame;
						tacBuildNav_BuildTiles.Start();
						slice.Restart();
					}
					// tilesAt holds only the tiles already created at this grid column, in the
					// order the floor hits were returned.
					tilesAt.Clear();
					foreach (CastResult result in ((BaseMap)this.TacticalMap).CastAllFloorsAt(point, UnityLayers.FloorAllMask, null, 0.3f))
					{
						if (result.Point.y >= aabb.Min.y && result.Point.y <= aabb.Max.y)
						{
							NodeAreas tileAreas = default(NodeAreas);
							foreach (NavWalkabilityData surface in this.TacticalMap.AgentWalkability)
							{
								// The collider's layer is turned into a single bit so it can be
								// tested against the surface's walkable layers.
								LayerMask mask = 1 << result.Collider.gameObject.layer;
								if ((surface.WalkableLayers & mask) != 0)
								{
									NodeAreas hitAreas = new NodeAreas
									{
										AreaMask = surface.WalkableNavArea.AreaMask
									};
									// This walks back over the column's earlier tiles and clears
									// area bits that those tiles already own. It stops once the
									// vertical gap exceeds the agent's height. For example, with
									// an agent height of 1.8, a tile at 3.0 over a hit at 1.0 (gap
									// 2.0) stops the walk, while a tile at 2.5 (gap 1.5) clears
									// its areas from this hit.
									for (int i = tilesAt.Count - 1; i >= 0; i--)
									{
										if (hitAreas.AreaMask == 0u)
										{
											break;
										}
										if (tilesAt[i].Center.y - result.Point.y > surface.AgentNavSettings.AgentHeight)
										{
											break;
										}
										hitAreas.AreaMask &= ~tilesAt[i].OriginalAreas.AreaMask;
									}
									if (hitAreas.AreaMask != 0u && this.IsValidTile(result, surface))
									{
										tileAreas.AreaMask |= hitAreas.AreaMask;
									}
								}
							}
							// A node is added only if at least one surface kept an area at this
							// hit.
							if (tileAreas.AreaMask != 0u)
							{
								TacGraphNode tile = new TacGraphNode(result.Point, tileAreas);
								tilesAt.Add(tile);
								this.NodeGraph.AddNode(tile);
							}
						}
					}
				}
			}
			yield return Timing.Current.Call(this.FilterTileSupport(aabb, slice), null);
			yield break;
		}

		/// <summary>
		/// Fails if the surface's agent shape, cast at the tile centre, overlaps walkable geometry.
		/// It passes at once when the agent radius is smaller than the smaller tile dimension.
		/// Otherwise every grid offset within the radius must have a node of this surface's area.
		/// </summary>
		private bool HasSupport(GraphNode center, NavWalkabilityData surface)
		{
			NavSettings settings = surface.AgentNavSettings;
			NodeAreas centerAreas = new NodeAreas
			{
				AreaMask = surface.WalkableNavArea.AreaMask
			};
			if (this.CastForSurface(surface, center.Center, center.Center))
			{
				return false;
			}
			float minDimension = Utl.Min(this.TileSize);
			if (settings.AgentRadius < minDimension)
			{
				return true;
			}
			Vector3 outerAreaSize = Utl.FloorToMultiple(Vector3.one * settings.AgentRadius, this.NodeSize);
			// The tolerance of a tenth of the tile size stops float accumulation from skipping the
			// last grid step.
			float error = minDimension / 10f;
			for (float x = center.Center.x - outerAreaSize.x; x <= center.Center.x + outerAreaSize.x + error; x += this.NodeSize.x)
			{
				for (float z = center.Center.z - outerAreaSize.z; z <= center.Center.z + outerAreaSize.z + error; z += this.NodeSize.z)
				{
					Vector3 outer = new Vector3(x, center.Center.y, z);
					float dist = (outer - center.Center).magnitude;
					// The centre itself and grid points outside the radius circle are skipped.
					if (!Utl.IsZero(dist, 1E-05f) && dist <= settings.AgentRadius)
					{
						float maxSlope = dist * Mathf.Tan(0.017453292f * settings.AgentMaxSlope);
						// The step count is the larger axis offset in nodes. An offset of (1.0,
						// 0.5) with 0.5 nodes gives max(2, 1) = 2, so the allowed height
						// difference is the larger of 2 × AgentClimb and dist × tan(max slope).
						float count = Mathf.Max(Mathf.Abs(outer.x - center.Center.x) / this.NodeSize.x, Mathf.Abs(outer.z - center.Center.z) / this.NodeSize.z);
						float outerMax = settings.AgentClimb * count;
						float climb = Mathf.Max(maxSlope, outerMax);
						if (this.NodeGraph.GetNode(outer, centerAreas, null, climb, GraphNode.AreasType.Surface) == null)
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		private IEnumerator<NextUpdate> FilterTileSupport(AABB aabb, TimeSlice slice)
		{
			UnityProfilerScope tacBuildNav_FilterTileSupport = new UnityProfilerScope("TacBuildNav-FilterTileSupport");
			using (tacBuildNav_FilterTileSupport)
			{
				foreach (GraphNode tile in this.NodeGraph.GetNodes(aabb))
				{
					if (slice.IsElapsed)
					{
						tacBuildNav_FilterTileSupport.Stop();
						yield return NextUpdate.NextFrame;
						tacBuildNav_FilterTileSupport.Start();
						slice.Restart();
					}
					foreach (NavWalkabilityData surface in this.TacticalMap.AgentWalkability)
					{
						NodeAreas test = new NodeAreas
						{
							AreaMask = surface.WalkableNavArea.AreaMask
						};
						// Only this surface's area bits are removed from the tile; areas from
						// other surfaces stay.
						if (tile.OriginalAreas.Contains(test) && !this.HasSupport(tile, surface))
						{
							GraphNode graphNode = tile;
							NodeAreas originalAreas = default(NodeAreas);
							originalAreas.AreaMask = tile.OriginalAreas.AreaMask;
							originalAreas.AreaMask &= ~test.AreaMask;
							graphNode.SetOriginalAreas(originalAreas);
						}
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// Sweeps the agent shape from src to dst on the surface's walkable layers. With a valid
		/// capsule this is a single cast; otherwise it tries the eight prism boxes in turn and
		/// stops at the first hit.
		/// </summary>
		private bool CastForSurface(NavWalkabilityData surface, Vector3 src, Vector3 dst)
		{
			this._cast.LayerMask = surface.WalkableLayers;
			this._cast.SetLine(src, dst);
			NavSettings settings = surface.AgentNavSettings;
			if (settings.HasValidCapsule())
			{
				this._cast.Capsule = new Capsule?(settings.GetCapsule());
				return this._cast.Cast();
			}
			List<Box> prism = settings.GetPrism(8);
			for (int i = 0; i < prism.Count; i++)
			{
				this._cast.Box = new Box?(prism[i]);
				if (this._cast.Cast())
				{
					return true;
				}
			}
			return false;
		}

		private bool IsValidTile(CastResult floorHit, NavWalkabilityData surface)
		{
			return Vector3.Angle(Vector3.up, floorHit.Normal) <= surface.AgentNavSettings.AgentMaxSlope;
		}

		/// <summary>
		/// The per-tile climb is the larger of AgentClimb and the rise of the max slope across one
		/// node. A 45° slope with 0.5 nodes and a climb of 0.3 gives 0.5.
		/// </summary>
		private float GetTileClimb(NavSettings settings)
		{
			float tileMax = Mathf.Tan(0.017453292f * settings.AgentMaxSlope);
			return Mathf.Max(new float[]
			{
				settings.AgentClimb,
				this.NodeSize.x * tileMax,
				this.NodeSize.z * tileMax
			});
		}

		private float GetMaxTileClimb()
		{
			return this.TacticalMap.AgentWalkability.Max((NavWalkabilityData w) => this.GetTileClimb(w.AgentNavSettings));
		}

		private IEnumerator<NextUpdate> BuildAdjacency(AABB aabb, TimeSlice slice)
		{
			UnityProfilerScope tacBuildNav_BuildAdjacency = new UnityProfilerScope("TacBuildNav-BuildAdjacency");
			using (tacBuildNav_BuildAdjacency)
			{
				float maxTileClimb = this.GetMaxTileClimb();
				// Only four of the eight neighbour directions are tried. The links are
				// bidirectional, so each opposite direction is covered from the neighbour's side.
				Vector3[] directions = new Vector3[]
				{
					new Vector3(0f, 0f, this.NodeSize.z),
					new Vector3(this.NodeSize.x, 0f, this.NodeSize.z),
					new Vector3(this.NodeSize.x, 0f, 0f),
					new Vector3(this.NodeSize.x, 0f, -this.NodeSize.z)
				};
				foreach (TacGraphNode tile in this.NodeGraph.GetNodes(aabb).Cast<TacGraphNode>())
				{
					if (slice.IsElapsed)
					{
						tacBuildNav_BuildAdjacency.Stop();
						yield return NextUpdate.NextFrame;
						tacBuildNav_BuildAdjacency.Start();
						slice.Restart();
					}
					foreach (Vector3 dir in directions)
					{
						this.AddValidMoveLinks(tile, dir, maxTileClimb, aabb);
					}
				}
			}
			yield break;
		}

		private void AddValidMoveLinks(TacGraphNode node, Vector3 delta, float maxTileClimb, AABB aabb)
		{
			// Targets outside the link bounds are skipped.
			if (!aabb.Contains(node.Center + delta))
			{
				return;
			}
			List<GraphNode> links = this.TileGraph.GetNodes(node.Center + delta);
			if (links == null)
			{
				return;
			}
			int first;
			int end;
			// The search is limited to nodes in this column whose height lies within maxTileClimb
			// of the tile, taken as the index range [first, end).
			if (!TileGraph.GetNodeRange(links, node.Height - maxTileClimb, node.Height + maxTileClimb, out first, out end))
			{
				return;
			}
			for (int i = first; i < end; i++)
			{
				TacGraphNode neighbor = (TacGraphNode)links[i];
				NodeAreas areas = default(NodeAreas);
				foreach (NavWalkabilityData surface in this.TacticalMap.AgentWalkability)
				{
					// A surface contributes its area only if both tiles carry it, their height
					// difference fits that surface's climb, and the agent sweep between the two
					// centres hits nothing.
					if ((surface.WalkableNavArea.AreaMask & node.OriginalAreas.AreaMask & neighbor.OriginalAreas.AreaMask) != 0u && Mathf.Abs(node.Height - neighbor.Height) <= this.GetTileClimb(surface.AgentNavSettings) && !this.CastForSurface(surface, node.Center, neighbor.Center))
					{
						areas.AreaMask |= surface.WalkableNavArea.AreaMask;
					}
				}
				if (areas.AreaMask != 0u)
				{
					NodeLink link = new NodeLink(node, neighbor, areas)
					{
						Bidirectional = true
					};
					this.NodeGraph.AddLink(link);
				}
			}
		}

		/// <summary>
		/// This is the single cast shared by all casts; its layer mask and shape are overwritten
		/// before each use.
		/// </summary>
		private PhysicsCast _cast;

		private Transform _root;
	}
}
