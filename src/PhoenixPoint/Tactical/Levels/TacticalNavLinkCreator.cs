/*
 * Generates navigation links between neighbouring floor spots at different heights, for each
 * configured agent. On level Loaded it rebuilds links over the whole map bounds. UpdateNavLinks
 * can also rebuild a region: it destroys the procedural links found there, then scans a
 * downward-ray grid over the bounds grown by one unit. For each walkable, not-too-steep floor hit,
 * nearby spots are sampled. Each link type whose height range fits the drop gets a link unless
 * capsule sweeps find the way blocked or a matching link already exists. The cast objects are
 * reused fields, so SetupPhysicsCasts must run before each agent's scan.
 */
using System;
using System.Linq;
using Base;
using Base.Entities;
using Base.Levels;
using Base.Levels.Nav;
using Base.Utils.Maths;
using PhoenixPoint.Common.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels;

public class TacticalNavLinkCreator : MonoBehaviour, ILevelStateListener
{
	/// <summary>
	/// Settings of one link type that are passed to the nav mesh; the area sets are looked up by
	/// name on first use and cached in the struct.
	/// </summary>
	[Serializable]
	public struct NavLinkData
	{
		public string AreaName;

		public float Width;

		public float Cost;

		public bool FlatCost;

		public LinkDirection LinkDirection;

		public bool RequireLowCover;

		public float LowCoverAgentHeightOverride;

		public string[] ExclusiveAreasNames;

		private NavAreas _navAreas;

		private NavAreas _exclusiveAreas;

		public NavAreas GetNavAreas(INavMesh navMesh)
		{
			// An empty result is not told apart from the uncached state, so the lookup repeats
			// while it stays empty.
			if (_navAreas.Empty)
			{
				_navAreas = navMesh.GetNavAreas(AreaName);
			}
			return _navAreas;
		}

		public NavAreas GetExclusiveNavAreas(INavMesh navMesh)
		{
			// Looked up only when names are given; otherwise the default empty set is returned.
			if (_exclusiveAreas.Empty && ExclusiveAreasNames != null && ExclusiveAreasNames.Length != 0)
			{
				_exclusiveAreas = navMesh.GetNavAreas(ExclusiveAreasNames);
			}
			return _exclusiveAreas;
		}
	}

	[Serializable]
	public struct NavLinkRange
	{
		public float Min;

		public float Max;

		public NavLinkRange(float min, float max)
		{
			Min = min;
			Max = max;
		}

		/// <summary>
		/// The default range is half-open [Min, Max): with Min 0.5 and Max 1.5, 0.5 is in and 1.5
		/// is out.
		/// </summary>
		public bool IsInRange(float value, bool isMinInclusive = true, bool isMaxInclusive = false)
		{
			bool aboveMin = ((!isMinInclusive) ? (value > Min) : (value >= Min));
			bool belowMax = (isMaxInclusive ? (value <= Max) : (value < Max));
			return aboveMin && belowMax;
		}
	}

	public enum LinkDirection
	{
		Bidirectional,
		HighToLow,
		LowToHigh
	}

	[Serializable]
	public class NavLinkType
	{
		public string Name;

		public NavLinkRange Range;

		public NavLinkData Data;

		public NavLinkType(string name, NavLinkRange range, NavLinkData data)
		{
			Name = name;
			Range = range;
			Data = data;
		}
	}

	[Serializable]
	public class NavLinksOfAgent
	{
		public PerceptionComponentDef PerceptionComponent;

		public string NavAgentName;

		public string[] WalkableAreaNames = new string[1] { "Walkable" };

		public float ValidPositionMaxDistance = 0.25f;

		/// <summary>
		/// Maximum slope in degrees, turned into a minimum normal y component in CreateNavLinks.
		/// </summary>
		[Range(0f, 90f)]
		public float MaximumFloorInclination = 30f;

		public NavLinkType[] NavLinks;
	}

	private const string _navLinkName = "ProceduralNavLink";

	[Tooltip("Add TacticalNavLinkDebug component to the NavLink game object that holds its start and end links, and the NavAreas name")]
	public bool AddDebugComponentsToTheNavLinks;

	public NavLinksOfAgent[] NavLinksOfAgents;

	private TacticalMap _map;

	private PhysicsCast _tileCast;

	private PhysicsCast _adjacentTileCast;

	private PhysicsCast _capsuleCast;

	private PhysicsCast _navLinkBoxSearchCast;

	private static readonly Vector3 _tileCastVerticalOffset = Vector3.up;

	private const float CapsuleNudge = 0.1f;

	/// <summary>
	/// Static and never reset, so the counter is shared by all creators and keeps link names
	/// distinct within a run.
	/// </summary>
	private static int _navLinksCount = 0;

	private INavMesh INavMesh => _map.INavMesh;

	private void Awake()
	{
		_map = GetComponent<TacticalMap>();
		_tileCast = new PhysicsCast
		{
			LayerMask = (int)UnityLayers.FloorAllMask,
			SingleResult = false
		};
		_adjacentTileCast = new PhysicsCast
		{
			LayerMask = (int)UnityLayers.FloorAllMask,
			SingleResult = true
		};
		_capsuleCast = new PhysicsCast
		{
			LayerMask = (int)UnityLayers.FloorWallsAll,
			SingleResult = true
		};
		_navLinkBoxSearchCast = new PhysicsCast
		{
			LayerMask = UnityLayers.Searchable.Mask,
			Ray = new Ray(Vector3.zero, Vector3.zero),
			SingleResult = false,
			FilterPredicate = (CastResult result) => result.Transform.parent.name.Contains("ProceduralNavLink")
		};
	}

	public void UpdateNavLinks(Bounds bounds, NavLinksOfAgent navLinksOfAgent)
	{
		DestroyNavLinks(bounds);
		// Extents grow by one unit on each side, so the scan also reaches spots just beyond the
		// cleared region and can link into it.
		bounds.extents += Vector3.one;
		CreateNavLinks(bounds, navLinksOfAgent);
	}

	public void UpdateNavLinks(Bounds bounds)
	{
		NavLinksOfAgent[] navLinksOfAgents = NavLinksOfAgents;
		foreach (NavLinksOfAgent navLinksOfAgent in navLinksOfAgents)
		{
			UpdateNavLinks(bounds, navLinksOfAgent);
		}
	}

	public int LevelListenerPriority => 0;

	public void OnLevelStateChanged(Level level, Level.State prevState, Level.State state)
	{
		if (state == Level.State.Loaded)
		{
			UpdateNavLinks(_map.Bounds);
		}
	}

	private void CreateNavLinks(Bounds bounds, NavLinksOfAgent navLinksOfAgent)
	{
		// Set up per agent because the cast filters depend on the agent's walkable areas and its
		// capsule.
		SetupPhysicsCasts(bounds, INavMesh.GetNavAreas(navLinksOfAgent.WalkableAreaNames), navLinksOfAgent.ValidPositionMaxDistance, navLinksOfAgent.PerceptionComponent);
		Rect xZGridRange = new Rect
		{
			xMin = bounds.min.x,
			yMin = bounds.min.z,
			xMax = bounds.max.x,
			yMax = bounds.max.z
		};
		// Converts the slope limit to the smallest allowed normal y: 30 degrees gives about 0.866,
		// and steeper hits are skipped.
		float minTileNormalYComponent = Mathf.Cos(navLinksOfAgent.MaximumFloorInclination * ((float)Math.PI / 180f));
		// One ray per grid point goes down from the top of the bounds; _tileCast keeps every hit,
		// so stacked floors are each processed.
		foreach (Vector3 gridPoint in TacticalMap.PointsOnXZGrid(xZGridRange, bounds.max.y))
		{
			_tileCast.Ray.origin = gridPoint;
			_tileCast.Ray.direction = Vector3.down;
			if (!_tileCast.Cast())
			{
				continue;
			}
			foreach (CastResult tileHit in _tileCast.Results)
			{
				if (!(Vector3.Dot(tileHit.Normal, Vector3.up) < minTileNormalYComponent))
				{
					Vector3 point = tileHit.Point;
					// The sampling radius is at least 1 (2 × 0.5): an agent radius of 0.7 gives
					// 1.4.
					float radius = 2f * Mathf.Max(0.5f, INavMesh.GetNavSettings(navLinksOfAgent.NavAgentName).AgentRadius);
					foreach (Vector3 tilePosition in TacticalMap.GetAdjacentUnitPositions(tileHit.Point, true, radius))
					{
						_adjacentTileCast.Ray.origin = tilePosition + _tileCastVerticalOffset;
						_adjacentTileCast.Ray.direction = Vector3.down;
						// The neighbour cast starts one unit above the sampled spot and keeps only
						// the nearest valid hit, which must also pass the slope limit.
						if (!_adjacentTileCast.Cast() || Vector3.Dot(_adjacentTileCast.Results[0].Normal, Vector3.up) < minTileNormalYComponent)
						{
							continue;
						}
						Vector3 adjacentPoint = _adjacentTileCast.Results[0].Point;
						// Positive when the scanned spot is higher than its neighbour.
						float tileHeightDifference = point.y - adjacentPoint.y;
						foreach (NavLinkType linkType in navLinksOfAgent.NavLinks)
						{
							// Checks run from cheapest to dearest: height range, then capsule
							// sweeps, then the nav mesh query.
							if (!linkType.Range.IsInRange(tileHeightDifference) || IsAdjacentTileBlocked(point, tilePosition, tileHeightDifference, linkType, navLinksOfAgent.NavAgentName) || NavLinkExists(point, adjacentPoint, linkType))
							{
								continue;
							}
							string name = NavMeshMap.NavigableRootPath + "/ProceduralNavLinks/ProceduralNavLink" + _navLinksCount++;
							Vector3 linkStart = point;
							Vector3 linkEnd = adjacentPoint;
							// Links start at the scanned spot; LowToHigh swaps the ends, and only
							// Bidirectional asks the nav mesh for a two-way link.
							if (linkType.Data.LinkDirection == LinkDirection.LowToHigh)
							{
								Global.Swap(ref linkStart, ref linkEnd);
							}
							float cost = linkType.Data.Cost;
							if (linkType.Data.FlatCost)
							{
								// FlatCost divides by link length, so a cost of 4 on a 2-unit link
								// becomes 2.
								cost /= (linkEnd - linkStart).magnitude;
							}
							GameObject navLink = UnityUtil.FindOrCreate(name);
							// The link object sits at the hit collider's transform, not at either
							// end of the link.
							navLink.transform.position = tileHit.Transform.position;
							if (AddDebugComponentsToTheNavLinks)
							{
								// The component is added once; its Awake creates the StartLink and
								// EndLink children set just below.
								if (!navLink.GetComponent<TacticalNavLinkDebug>())
								{
									navLink.AddComponent<TacticalNavLinkDebug>();
								}
								TacticalNavLinkDebug linkDebug = navLink.GetComponent<TacticalNavLinkDebug>();
								linkDebug.StartLink.transform.position = linkStart;
								linkDebug.EndLink.transform.position = linkEnd;
								linkDebug.NavAreaName = linkType.Data.AreaName;
							}
							INavMesh.CreateNavLink(navLink, linkStart, linkEnd, linkType.Data.LinkDirection == LinkDirection.Bidirectional, linkType.Data.Width, cost, linkType.Data.GetNavAreas(INavMesh), INavMesh.GetNavSettings(navLinksOfAgent.NavAgentName));
						}
					}
				}
			}
		}
	}

	private void DestroyNavLinks(Bounds bounds)
	{
		_navLinkBoxSearchCast.Box = Box.FromCenterExtents(bounds.center, bounds.extents, Quaternion.identity);
		if (!_navLinkBoxSearchCast.Cast())
		{
			return;
		}
		foreach (CastResult result in _navLinkBoxSearchCast.Results)
		{
			UnityEngine.Object.Destroy(result.Transform.parent.gameObject);
		}
	}

	private void SetupPhysicsCasts(Bounds bounds, NavAreas areas, float validPositionMaxDistance, PerceptionComponentDef perceptionComponent)
	{
		// The height of the bounds lets a ray from the top reach the bottom.
		_tileCast.MaxDistance = bounds.max.y - bounds.min.y;
		_tileCast.FilterPredicate = (CastResult result) => _map.ValidPosition(result.Point, areas, validPositionMaxDistance);
		_adjacentTileCast.MaxDistance = bounds.max.y - bounds.min.y;
		_adjacentTileCast.FilterPredicate = (CastResult result) => _map.ValidPosition(result.Point, areas, validPositionMaxDistance);
		// Ordering by distance makes Results[0] the nearest hit, which CreateNavLinks reads.
		_adjacentTileCast.SetOrderByDistance();
		_capsuleCast.LayerMask = (int)UnityLayers.FloorWallsAll;
		_capsuleCast.Capsule = perceptionComponent.GetCapsule();
	}

	/// <summary>
	/// A horizontal sweep of the agent capsule, one unit from the spot toward its neighbour, comes
	/// first. If it hits, ordinary types are blocked, and low-cover types sweep again lifted
	/// (optionally taller) and are blocked on a hit. If the first sweep is clear, low-cover types
	/// are blocked, so they only link past something low. Last, a sweep down from the neighbour
	/// over the height difference blocks on any hit.
	/// </summary>
	private bool IsAdjacentTileBlocked(Vector3 tilePos, Vector3 adjacentTilePos, float tileHeightDifference, NavLinkType linkType, string navAgentName)
	{
		_capsuleCast.MaxDistance = 1f;
		_capsuleCast.Ray.origin = tilePos;
		_capsuleCast.Ray.direction = (adjacentTilePos - tilePos).normalized;
		// Moves the capsule's bottom (p0.y minus r) to 0.7 above the origin: with p0.y 0.5 and r
		// 0.5 the bottom is 0, so the lift is 0.7.
		float lift = 0.700000048f - (_capsuleCast.Capsule.Value.p0.y - _capsuleCast.Capsule.Value.r);
		Vector3 liftOffset = Vector3.up * lift;
		if (_capsuleCast.Cast())
		{
			if (!linkType.Data.RequireLowCover)
			{
				return true;
			}
			_capsuleCast.Ray.origin = tilePos + liftOffset;
			Capsule capsule = _capsuleCast.Capsule.Value;
			if (linkType.Data.LowCoverAgentHeightOverride > 0f)
			{
				Vector3 raisedTop = capsule.p1;
				raisedTop.y = capsule.p0.y + linkType.Data.LowCoverAgentHeightOverride;
				// The capsule top is raised to p0.y plus the override for one cast, then restored
				// so later casts use the agent's capsule.
				_capsuleCast.Capsule = new Capsule(capsule.p0, raisedTop, capsule.r);
				_capsuleCast.Cast();
				_capsuleCast.Capsule = capsule;
			}
			else
			{
				_capsuleCast.Cast();
			}
			if (_capsuleCast.HasResults)
			{
				return true;
			}
		}
		else if (linkType.Data.RequireLowCover)
		{
			return true;
		}
		_capsuleCast.MaxDistance = tileHeightDifference;
		// Low-cover types start the downward check from the lifted height.
		_capsuleCast.Ray.origin = adjacentTilePos + (linkType.Data.RequireLowCover ? liftOffset : Vector3.zero);
		_capsuleCast.Ray.direction = Vector3.down;
		return _capsuleCast.Cast();
	}

	private bool NavLinkExists(Vector3 linkStart, Vector3 linkEnd, NavLinkType linkType)
	{
		// Expand adds 0.2 to the size, 0.1 per side, matching the 0.1 tolerance for end points
		// below.
		Bounds bounds = Utl.MinMaxBounds(Vector3.Min(linkStart, linkEnd), Vector3.Max(linkStart, linkEnd));
		bounds.Expand(new Vector3(0.1f, 0.1f, 0.1f) * 2f);
		NavAreas linkTypeAreas = linkType.Data.GetNavAreas(INavMesh);
		NavAreas linkExclusiveAreas = linkType.Data.GetExclusiveNavAreas(INavMesh);
		return INavMesh.GetNavLinks(bounds).Any(delegate(NavLink link)
		{
			Vector3 start = link.GetStart();
			Vector3 end = link.GetEnd();
			// The ends match within 0.1 in either order, so a reversed existing link also counts.
			if ((Utl.Equals(start, linkStart, 0.1f) && Utl.Equals(end, linkEnd, 0.1f)) || (Utl.Equals(start, linkEnd, 0.1f) && Utl.Equals(end, linkStart, 0.1f)))
			{
				NavAreas validAreas = link.GetValidAreas();
				// A matching link counts as present when its areas contain this type's areas or
				// overlap its exclusive areas.
				if (validAreas.Contains(linkTypeAreas))
				{
					return true;
				}
				if (validAreas.Intersects(linkExclusiveAreas))
				{
					return true;
				}
			}
			return false;
		});
	}
}
