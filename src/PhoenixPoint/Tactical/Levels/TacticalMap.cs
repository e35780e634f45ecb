/*
 * Extends a nav-mesh map with the tactical grid: cell snapping and enumeration, cover detection,
 * actor lookups, ray filters and queued map updates. Callers add update requests to a shared list.
 * A coroutine started by InitMap checks that list about once a second, merges the requested bounds
 * and rebuilds the nav mesh, then nav links, then the voxel matrix, then each registered handler,
 * in that order. It then marks the batch done and raises OnMapUpdated. When BattleGridSnap is on,
 * the grid helpers assume one-unit cells whose centers sit at half-unit offsets, such as 0.5 and
 * 1.5.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Base.Core;
using Base.Entities;
using Base.Levels;
using Base.Levels.Nav;
using Base.Levels.Nav.Tiled;
using Base.Utils;
using Base.Utils.Maths;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Levels.Destruction;
using PhoenixPoint.Tactical.Levels.Mist;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels
{
	public class TacticalMap : NavMeshMap
	{
		/// <summary>
		/// A queued update; a null AreaBounds means the whole map. The update coroutine sets Done
		/// only after the nav mesh, links, voxels and handlers have all finished, and
		/// WaitForMapUpdate polls it.
		/// </summary>
		public class MapUpdateRequest
		{
			public Bounds? AreaBounds;

			public bool Done;

			public string RequestSource;

			/// <summary>
			/// A request with no bounds widens its whole batch to the full map, because the merge
			/// step is skipped whenever any pending request lacks bounds.
			/// </summary>
			public static MapUpdateRequest Everything(string requestSource)
			{
				return new MapUpdateRequest(null, requestSource);
			}

			public MapUpdateRequest(Bounds? bounds, string requestSource)
			{
				AreaBounds = bounds;
				Done = false;
				RequestSource = requestSource;
			}

			public override string ToString()
			{
				string description = $"[Done: {Done}";
				if (AreaBounds.HasValue)
				{
					description += $", Bounds: {AreaBounds.Value}";
				}
				description = description + ", RequestSource: " + RequestSource + "]";
				return description;
			}
		}

		/// <summary>
		/// Called once per update with the bounds that were processed, after nav links and voxels
		/// are rebuilt; returning null means the handler has no asynchronous work to wait for.
		/// </summary>
		public delegate IEnumerator<NextUpdate> MapUpdateHandler(Bounds bounds);

		public delegate void MapUpdatedHandler();

		/// <summary>
		/// The raycast cover path uses the literal factors 0.4 and 0.8 rather than these constants,
		/// so changing only the constants leaves it unchanged.
		/// </summary>
		public const float LowCoverHeightRatio = 0.4f;

		public const float HighCoverHeightRatio = 0.8f;

		public const float TileSize = 1f;

		public const float HalfTileSize = 0.5f;

		public const float FloorHeight = 2.4f;

		public const float HalfFloorHeight = 1.2f;

		public const float QuarterFloorHeight = 0.6f;

		public const float RangeTolerance = 0.05f;

		/// <summary>
		/// When true, cover tests use box overlaps, and actorHeight and CoverDetectionDistance have
		/// no effect on the result.
		/// </summary>
		[ConsoleVariable(Alias = "covers_use_aabb", Description = "Use AABB clips for testing for cover instead of raycasts.")]
		public static bool UseAABBCoverDetection = true;

		[ConsoleVariable(Alias = "covers_show_aabb", Description = "Show AABB clips when testing for cover.")]
		public static bool ShowCoverAABB = false;

		/// <summary>
		/// Each probe box has this size across and up, so the default gives extents of 0.125.
		/// </summary>
		[ConsoleVariable(Alias = "covers_aabb_thickness", Description = "The thickness of the AABB boxes used for cover detection")]
		public static float AABBThickness = 0.25f;

		/// <summary>
		/// Half the probe box length along the probe direction; the box is centered on the tile
		/// edge, so the default 0.3 spans 0.2 to 0.8 units from the tile center.
		/// </summary>
		[ConsoleVariable(Alias = "covers_aabb_protrude", Description = "How much the AABB boxes used for cover detection protrude into the next tile.")]
		public static float AABBProtrude = 0.3f;

		private GameObject _tacActorTransforms;

		/// <summary>
		/// Shared by RequestMapUpdate, the update coroutine, IsMapUpdateInProgress and the debug
		/// output.
		/// </summary>
		private readonly List<MapUpdateRequest> _mapUpdateRequests = new List<MapUpdateRequest>();

		/// <summary>
		/// True only while UpdateMapCoroutine runs, so IsMapUpdateInProgress never restarts the
		/// coroutine in the middle of an update. CleanupMap also clears it.
		/// </summary>
		private bool _updatingMap;

		private IUpdateable _mapUpdateCrt;

		public float CoverDetectionDistance = 1f;

		public readonly List<Projectile> ProjectilesInFlight = new List<Projectile>();

		private List<MapUpdateHandler> _mapUpdateHandlers = new List<MapUpdateHandler>();

		/// <summary>
		/// Reused by every ClipsWithCover call; only the first entries, up to the count the query
		/// returns, are read.
		/// </summary>
		private Collider[] _coverClips = new Collider[16];

		/// <summary>
		/// Looked up lazily and cached; InitMap clears the cache so it is found again after a map
		/// reload.
		/// </summary>
		public GameObject TacActorTransforms => _tacActorTransforms ?? (_tacActorTransforms = UnityUtil.FindOrCreate("/TacticalActors/Transforms", true));

		/// <summary>
		/// Returns true while debris hulks are unbaked or support structures are running. Otherwise
		/// it reports whether requests are pending and, as a side effect, may wake the update
		/// coroutine on this frame.
		/// </summary>
		public bool IsMapUpdateInProgress
		{
			get
			{
				if (!DebrisChunks.HasUnbakedHulks && !SupportStruct.IsRunning)
				{
					return GetMapUpdateStatusAndForceMapUpdate();
				}
				return true;
			}
		}

		public List<TacticalExclusionZone> ExclusionZones { get; private set; } = new List<TacticalExclusionZone>();

		public bool HasActiveProjectiles => ProjectilesInFlight.Any((Projectile p) => p.IsActive);

		public event MapUpdatedHandler OnMapUpdated;

		public static List<Vector3> OrthogonalGridDirections { get; private set; } = new List<Vector3>();

		public static List<Vector3> DiagonalGridDirections { get; private set; } = new List<Vector3>();

		public static List<Vector3> AllGridDirections { get; private set; } = new List<Vector3>();

		/// <summary>
		/// Orthogonal order is right, left, forward, back. Diagonals are normalized to length 1, so
		/// each component is about 0.707. AllGridDirections holds all eight, orthogonal ones first.
		/// </summary>
		static TacticalMap()
		{
			OrthogonalGridDirections.Add(Vector3.right);
			OrthogonalGridDirections.Add(Vector3.left);
			OrthogonalGridDirections.Add(Vector3.forward);
			OrthogonalGridDirections.Add(Vector3.back);

			DiagonalGridDirections.Add(new Vector3(1f, 0f, 1f).normalized);
			DiagonalGridDirections.Add(new Vector3(1f, 0f, -1f).normalized);
			DiagonalGridDirections.Add(new Vector3(-1f, 0f, 1f).normalized);
			DiagonalGridDirections.Add(new Vector3(-1f, 0f, -1f).normalized);

			AllGridDirections.AddRange(OrthogonalGridDirections);
			AllGridDirections.AddRange(DiagonalGridDirections);
		}

		/// <summary>
		/// Needs a TimeSource component on the same object. No queued request is processed until
		/// this has started the update coroutine.
		/// </summary>
		public void InitMap()
		{
			ActorLayers = UnityLayers.Characters.Mask;
			FloorLayers = UnityLayers.FloorAllMask;
			InitBounds();
			TimeSource timeSource = GetComponent<TimeSource>();
			_mapUpdateCrt = timeSource.Timing.Start(HandleMapUpdateRequests(timeSource));
			_tacActorTransforms = null;
		}

		public void RegisterExclusionZone(TacticalExclusionZone zone)
		{
			ExclusionZones.Add(zone);
		}

		public void UnregisterExclusionZone(TacticalExclusionZone zone)
		{
			ExclusionZones.Remove(zone);
		}

		/// <summary>
		/// Stops the coroutine and clears the flag so a later InitMap starts fresh. Pending
		/// requests are dropped without being marked Done.
		/// </summary>
		public override void CleanupMap()
		{
			base.CleanupMap();
			_mapUpdateRequests.Clear();
			_mapUpdateCrt?.Stop();
			_updatingMap = false;
			_mapUpdateCrt = null;
		}

		private IEnumerator<NextUpdate> HandleMapUpdateRequests(TimeSource ts)
		{
			while (true)
			{
				if (_mapUpdateRequests.Count > 0)
				{
					// Works on a snapshot, so requests added during the update stay in the list
					// for the next pass.
					List<MapUpdateRequest> currentRequests = new List<MapUpdateRequest>();
					currentRequests.AddRange(_mapUpdateRequests);
					Bounds? updateBounds = null;
					if (!currentRequests.Any((MapUpdateRequest r) => !r.AreaBounds.HasValue))
					{
						// Encapsulate grows the box to cover each request. For example, boxes of
						// size 2 centered at the origin and at (5,0,0) merge into min (-1,-1,-1),
						// max (6,1,1).
						Bounds mergedBounds = currentRequests[0].AreaBounds.Value;
						for (int i = 1; i < currentRequests.Count; i++)
						{
							mergedBounds.Encapsulate(currentRequests[i].AreaBounds.Value);
						}
						updateBounds = mergedBounds;
					}
					// Waits for the whole update, handlers included, before any request in the
					// batch is marked done.
					yield return ts.Timing.Call(UpdateMapCoroutine(updateBounds));
					// Removes only the snapshot's requests, so later ones survive.
					foreach (MapUpdateRequest currentRequest in currentRequests)
					{
						currentRequest.Done = true;
						_mapUpdateRequests.Remove(currentRequest);
					}
					this.OnMapUpdated?.Invoke();
				}
				// The one-second idle wait can be cut short when
				// GetMapUpdateStatusAndForceMapUpdate restarts the coroutine.
				yield return NextUpdate.Seconds(1f);
			}
		}

		public void RequestMapUpdate(MapUpdateRequest request)
		{
			_mapUpdateRequests.Add(request);
		}

		/// <summary>
		/// Must run as a coroutine. It queues the request and then yields each frame until the
		/// update loop marks it Done.
		/// </summary>
		public IEnumerator<NextUpdate> WaitForMapUpdate(MapUpdateRequest request)
		{
			RequestMapUpdate(request);
			while (!request.Done)
			{
				yield return NextUpdate.NextFrame;
			}
		}

		public void AddMapUpdateHandler(MapUpdateHandler handler)
		{
			_mapUpdateHandlers.Add(handler);
		}

		public void RemoveMapUpdateHandler(MapUpdateHandler handler)
		{
			_mapUpdateHandlers.Remove(handler);
		}

		private bool GetMapUpdateStatusAndForceMapUpdate()
		{
			// Read before the restart, so the caller sees the state as of this call.
			bool updatePending = _mapUpdateRequests.Count > 0;
			if (!_updatingMap)
			{
				_mapUpdateCrt?.Restart(NextUpdate.ThisFrame);
			}
			return updatePending;
		}

		private IEnumerator<NextUpdate> UpdateMapCoroutine(Bounds? bounds = null)
		{
			_updatingMap = true;
			if (!bounds.HasValue)
			{
				bounds = Bounds;
			}
			NavMeshUpdateParams navMeshUpdateParams = new NavMeshUpdateParams
			{
				Bounds = bounds.Value
			};
			// The nav mesh update runs asynchronously, so the loop yields frames until it reports
			// completion.
			INavMesh.UpdateNavMesh(navMeshUpdateParams);
			while (INavMesh.IsUpdatingNavMesh())
			{
				yield return NextUpdate.NextFrame;
			}
			// Nav links and the voxel matrix are rebuilt only after the nav mesh finishes. Both
			// components must exist on this object.
			GetComponent<TacticalNavLinkCreator>().UpdateNavLinks(bounds.Value);
			GetComponent<TacticalVoxelMatrix>().UpdateVoxelMatrix();
			// Handlers run in registration order, and each returned coroutine is awaited before
			// the next handler is called.
			foreach (MapUpdateHandler mapUpdateHandler in _mapUpdateHandlers)
			{
				IEnumerator<NextUpdate> handlerCrt = mapUpdateHandler(bounds.Value);
				if (handlerCrt != null)
				{
					yield return Timing.Current.Call(handlerCrt);
				}
			}
			_updatingMap = false;
		}

		/// <summary>
		/// A null faction returns every actor of type T.
		/// </summary>
		public IEnumerable<T> GetTacActors<T>(TacticalFaction faction) where T : TacticalActorBase
		{
			foreach (T actor in GetActors<T>())
			{
				if (faction == null || actor.TacticalFaction == faction)
				{
					yield return actor;
				}
			}
		}

		/// <summary>
		/// Matches on the faction definition rather than the faction instance; null returns all
		/// actors of type T.
		/// </summary>
		public IEnumerable<T> GetTacActors<T>(TacticalFactionDef faction) where T : TacticalActorBase
		{
			foreach (T actor in GetActors<T>())
			{
				if (faction == null || actor.TacticalFaction.TacticalFactionDef == faction)
				{
					yield return actor;
				}
			}
		}

		/// <summary>
		/// relation is a flag mask, so an actor is included when its relation to relatedActor
		/// shares any bit with it.
		/// </summary>
		public IEnumerable<T> GetTacActors<T>(TacticalActorBase relatedActor, FactionRelation relation) where T : TacticalActorBase
		{
			foreach (T actor in GetActors<T>())
			{
				if ((relatedActor.RelationTo(actor) & relation) != 0)
				{
					yield return actor;
				}
			}
		}

		public IEnumerable<T> GetTacActors<T>(TacticalFaction relatedFaction, FactionRelation relation) where T : TacticalActorBase
		{
			foreach (T actor in GetActors<T>())
			{
				if ((relatedFaction.GetRelationTo(actor.TacticalFaction) & relation) != 0)
				{
					yield return actor;
				}
			}
		}

		/// <summary>
		/// Casts upward from gridPos for checkHeight units on the character and camera-collider
		/// layers. The filter drops dead actors, and it drops colliders with no actor because a
		/// null actor never compares equal to false. The method returns the actor of the first
		/// result.
		/// </summary>
		public TacticalActorBase GetTacActorBaseAt(Vector3 gridPos, float checkHeight = 1.2f)
		{
			_castCache.LayerMask = UnityLayers.Characters.Mask | UnityLayers.CameraCollider;
			_castCache.FilterPredicate = (CastResult result) => result.Collider.transform.GetActorFromTransform<TacticalActorBase>()?.IsDead == false;
			_castCache.Ray.origin = gridPos;
			_castCache.Ray.direction = Vector3.up;
			_castCache.MaxDistance = checkHeight;
			if (_castCache.CastAndReset())
			{
				return _castCache.Results[0].Collider.transform.GetActorFromTransform<TacticalActorBase>();
			}
			return null;
		}

		public TacticalActor GetTacActorAt(Vector3 gridPos, float checkHeight = 1.2f)
		{
			return GetTacActorBaseAt(gridPos, checkHeight) as TacticalActor;
		}

		/// <summary>
		/// Picks the snap direction with the largest dot product, and on ties keeps the earlier
		/// one. For example, (1,0,0.3) scores about 0.96 against right and 0.88 against (1,0,1)
		/// normalized, so it snaps to right. A zero direction gives the first entry, and an empty
		/// list returns the normalized input.
		/// </summary>
		public static Vector3 SnapToDirection(Vector3 direction, List<Vector3> snapDirections)
		{
			direction.Normalize();
			float bestDot = float.NegativeInfinity;
			Vector3 result = direction;
			foreach (Vector3 snapDirection in snapDirections)
			{
				float dot = Vector3.Dot(direction, snapDirection);
				if (!(dot <= bestDot))
				{
					bestDot = dot;
					result = snapDirection;
				}
			}
			return result;
		}

		public static IEnumerable<Vector3> GetAdjacentUnitPositions(Vector3 gridPos, bool includeDiagonals, float unitSize = 1f)
		{
			foreach (Vector3 orthoDir in OrthogonalGridDirections)
			{
				yield return gridPos + orthoDir * (1f * unitSize);
			}
			if (!includeDiagonals)
			{
				yield break;
			}
			foreach (Vector3 diagonalGridDirection in DiagonalGridDirections)
			{
				// The unit diagonal is scaled by unitSize times the square root of 2, so with
				// unitSize 1 the offset (0.707,0,0.707) becomes (1,0,1), a diagonal neighbor cell.
				yield return gridPos + diagonalGridDirection * Mathf.Sqrt(2f * 1f * unitSize * (1f * unitSize));
			}
		}

		/// <summary>
		/// Enumerates cell centers in the square around gridPos, then keeps those inside the ring.
		/// For gridPos (0.5,0,0.5) with range 0 to 1, nine centers are tested; the center and the
		/// four orthogonal neighbors pass, and the diagonals at 1.414 are dropped.
		/// </summary>
		public static IEnumerable<Vector3> GetPositionsInRange(Vector3 gridPos, float minRange, float maxRange)
		{
			IEnumerable<Vector3> gridPoints = PointsOnXZGrid(new Rect
			{
				xMin = gridPos.x - maxRange,
				xMax = gridPos.x + maxRange,
				yMin = gridPos.z - maxRange,
				yMax = gridPos.z + maxRange
			}, gridPos.y);
			foreach (Vector3 point in gridPoints)
			{
				// This is the plain distance rather than its square,
				// and it is compared against the ranges with a tolerance of 0.01.
				float distance = (gridPos - point).magnitude;
				if (Utl.GreaterThanOrEqualTo(distance, minRange, 0.01f) && Utl.LesserThanOrEqualTo(distance, maxRange, 0.01f))
				{
					yield return point;
				}
			}
		}

		/// <summary>
		/// Always true when grid snapping is off; otherwise the point must lie within 0.01 of its
		/// cell center.
		/// </summary>
		public static bool IsSnapped(Vector3 pos)
		{
			if (!TacticalConstants.BattleGridSnap)
			{
				return true;
			}
			return (pos - SnapXZToGrid(pos)).sqrMagnitude < 0.0001f;
		}

		public static Vector3 SnapXZToGrid(Vector3 pos)
		{
			if (!TacticalConstants.BattleGridSnap)
			{
				return pos;
			}
			// Floors to the cell corner, then moves to the center. For example, (3.7, y, -0.2)
			// becomes (3.5, y, -0.5).
			return new Vector3(Mathf.Floor(pos.x), pos.y, Mathf.Floor(pos.z)) + new Vector3(0.5f, 0f, 0.5f);
		}

		/// <summary>
		/// Gives the smallest cell center at or above a. For example, 1.5 gives 1.5, and 3.7 gives
		/// 4.5.
		/// </summary>
		public static float RoundToGridUp(float a)
		{
			return Mathf.Ceil(a - 0.5f) + 0.5f;
		}

		/// <summary>
		/// Gives the largest cell center at or below a. For example, 3.7 gives 3.5, 3.2 gives 2.5,
		/// and 1.5 gives 1.5.
		/// </summary>
		public static float RoundToGridDown(float a)
		{
			float cellFloor = Mathf.Floor(a);
			if (!(a - cellFloor >= 0.5f))
			{
				return cellFloor - 0.5f;
			}
			return cellFloor + 0.5f;
		}

		/// <summary>
		/// Shrinks the rectangle inward to the cell centers it contains. The 1E-05 keeps the
		/// inclusive loop from losing the last center to float error. For x from 0.2 to 2.9, the
		/// centers are 0.5, 1.5 and 2.5, so the count is 3 on that axis. A span holding no center,
		/// such as 0.6 to 0.9, counts 0 and yields nothing.
		/// </summary>
		public static IEnumerable<Vector3> PointsOnXZGrid(Rect rectXZ, float yPos, Base.Utils.ByRef<int> numberOfPoints = null)
		{
			Rect snapped = new Rect
			{
				xMin = RoundToGridUp(rectXZ.xMin),
				yMin = RoundToGridUp(rectXZ.yMin),
				xMax = RoundToGridDown(rectXZ.xMax) + 1E-05f,
				yMax = RoundToGridDown(rectXZ.yMax) + 1E-05f
			};
			if (numberOfPoints != null)
			{
				Vector2 size = snapped.size;
				// The count is computed right away, but the points are produced lazily only when
				// the result is enumerated.
				numberOfPoints.Value = Mathf.FloorToInt(size.x + 1f) * Mathf.FloorToInt(size.y + 1f);
			}
			return PointsOnXZGridSnapped(snapped, yPos);
		}

		private static IEnumerable<Vector3> PointsOnXZGridSnapped(Rect snapped, float yPos)
		{
			// Rows run along z in the outer loop and columns along x in the inner loop, each in
			// steps of one cell.
			for (float z = snapped.yMin; z <= snapped.yMax; z += 1f)
			{
				for (float x = snapped.xMin; x <= snapped.xMax; x += 1f)
				{
					yield return new Vector3(x, yPos, z);
				}
			}
		}

		/// <summary>
		/// Casts for the first floor from deltaUp above the snapped spot; if nothing is hit, the
		/// input height is kept.
		/// </summary>
		public Vector3 SnapXYZ(Vector3 pos, LayerMask floorLayers, float deltaUp = 0.5f)
		{
			pos = SnapXZToGrid(pos);
			CastResult castResult = CastFirstFloorAt(pos + Vector3.up * deltaUp, floorLayers);
			if (castResult.IsValid)
			{
				pos.y = castResult.Point.y;
			}
			return pos;
		}

		/// <summary>
		/// Splits each cell into divisor by divisor sub-cells and snaps x and z to the nearest
		/// sub-cell center; y comes from the floor cast.
		/// </summary>
		public Vector3 SnapXYZGranular(Vector3 pos, LayerMask floorLayers, int divisor = 1, float deltaUp = 0.5f)
		{
			Vector3 snapped = SnapXYZ(pos, floorLayers, deltaUp);
			if (divisor <= 1)
			{
				return snapped;
			}
			float stepSize = 1f / divisor;
			float x = SnapToStepSize(pos.x, snapped.x, stepSize);
			float z = SnapToStepSize(pos.z, snapped.z, stepSize);
			return new Vector3(x, snapped.y, z);
		}

		/// <summary>
		/// For 3.7 with a step of 0.5: the cell base is 3, the fraction 0.7 falls in sub-cell 1,
		/// giving center 0.75, so the result is 3.75. Magnitudes are used and the sign is put back,
		/// so -0.2 gives -0.25. The Min stops rounding from going past the cell's last sub-center.
		/// </summary>
		private static float SnapToStepSize(float f, float snappedF, float stepSize)
		{
			float sign = Mathf.Sign(f);
			snappedF = Mathf.Abs(snappedF);
			snappedF = Mathf.Floor(snappedF);
			f = Mathf.Abs(f);
			float subCentre = Mathf.Floor((f - Mathf.Floor(f)) / stepSize) * stepSize + stepSize / 2f;
			float lastSubCentre = snappedF + (1f - stepSize / 2f);
			return Mathf.Min(snappedF + subCentre, lastSubCentre) * sign;
		}

		/// <summary>
		/// Keeps a result only if its transform is neither one of the parents nor under any of
		/// them. Null parents are skipped.
		/// </summary>
		public static Func<CastResult, bool> IgnoreChildrenOf(params Transform[] parents)
		{
			return (CastResult r) => !parents.Any((Transform t) => t != null && r.Transform.IsChildOf(t));
		}

		/// <summary>
		/// Colliders with no actor always pass; an actor's collider passes only if the viewer's
		/// faction has revealed that actor.
		/// </summary>
		public static bool IgnoreNonVisibleActors(TacticalActorBase viewerActor, Collider c)
		{
			TacticalActorBase actor = c.GetComponentInParent<TacticalActorBase>();
			if (!(actor == null))
			{
				return viewerActor.TacticalFaction.Vision.IsRevealed(actor);
			}
			return true;
		}

		public static bool IgnoreNonVisibleActors(TacticalActorBase viewerActor, CastResult r)
		{
			return IgnoreNonVisibleActors(viewerActor, r.Collider);
		}

		/// <summary>
		/// The combined filter rejects hidden actors, the viewer itself, WindowPane-tagged
		/// colliders and any extra listed actors. With no extras, that check is skipped.
		/// </summary>
		public static Func<CastResult, bool> IgnoreMeAndNonVisibleActors(TacticalActorBase viewerActor, params ActorComponent[] additionalIgnoredActors)
		{
			Func<CastResult, bool> ignoreMeFilter = BaseMap.IgnoreActors((ActorComponent)viewerActor);
			Func<CastResult, bool> ignoreActorsFilter = ((additionalIgnoredActors.Length == 0) ? null : BaseMap.IgnoreActors(additionalIgnoredActors));
			return (CastResult r) => IgnoreNonVisibleActors(viewerActor, r) && ignoreMeFilter(r) && !r.Collider.CompareTag("WindowPane") && (ignoreActorsFilter == null || ignoreActorsFilter(r));
		}

		/// <summary>
		/// Checks the four orthogonal directions in order. With existingOnly false, the list always
		/// has four entries, including None covers.
		/// </summary>
		public List<CoverInfo> GetCoversAround(Vector3 pos, float actorHeight, bool existingOnly)
		{
			List<CoverInfo> covers = new List<CoverInfo>();
			foreach (Vector3 orthogonalGridDirection in OrthogonalGridDirections)
			{
				CoverInfo coverInfoInDirection = GetCoverInfoInDirection(pos, orthogonalGridDirection, actorHeight);
				if (!existingOnly || coverInfoInDirection.CoverType != CoverType.None)
				{
					covers.Add(coverInfoInDirection);
				}
			}
			return covers;
		}

		/// <summary>
		/// Any blocking, non-trigger collider in the box counts as cover, except WindowPane-tagged
		/// ones and colliders that are on a SlidingDoor or are its direct children.
		/// </summary>
		private bool ClipsWithCover(Vector3 center, Vector3 extents)
		{
			int volumeContentsNonAlloc = MapObstructions.GetVolumeContentsNonAlloc(center, extents, UnityLayers.BlockingAll, _coverClips, QueryTriggerInteraction.Ignore);
			for (int i = 0; i < volumeContentsNonAlloc; i++)
			{
				Collider collider = _coverClips[i];
				if (!collider.CompareTag("WindowPane") && !collider.GetComponent<SlidingDoor>() && (collider.transform.parent == null || !collider.transform.parent.GetComponent<SlidingDoor>()))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rotates a local offset whose +x axis points along dir. With dir forward, (0.5,y,0)
		/// becomes (0,y,0.5); with dir left, it becomes (-0.5,y,0).
		/// </summary>
		private static Vector3 OrientCenter(Vector3 xz, Vector3 dir)
		{
			Vector3 result = xz;
			result.x = xz.x * dir.x - xz.z * dir.z;
			result.z = xz.x * dir.z + xz.z * dir.x;
			return result;
		}

		/// <summary>
		/// The same rotation, but with absolute values so the extents stay positive. For an
		/// orthogonal dir this only swaps or keeps x and z.
		/// </summary>
		private static Vector3 OrientExtents(Vector3 xz, Vector3 dir)
		{
			Vector3 result = xz;
			result.x = Mathf.Abs(xz.x * dir.x - xz.z * dir.z);
			result.z = Mathf.Abs(xz.x * dir.z + xz.z * dir.x);
			return result;
		}

		private CoverInfo GetCoverInfoInDirectionAABB(Vector3 groundPos, Vector3 normalizedDir)
		{
			float aABBThickness = AABBThickness;
			float aABBProtrude = AABBProtrude;
			float probeHeight = 1.2f;
			float lowY = probeHeight / 2f - aABBThickness / 2f;
			float highY = probeHeight - aABBThickness / 2f;
			// Boxes sit on the tile edge at lateral offsets of -0.375, 0 and 0.375 by default. The
			// low row is centered at height 0.475 and the high row at 1.075.
			Bounds[] probeBoxes = new Bounds[6]
			{
				new Bounds(new Vector3(0.5f, lowY, aABBThickness / 2f - 0.5f), new Vector3(aABBProtrude * 2f, aABBThickness, aABBThickness)),
				new Bounds(new Vector3(0.5f, lowY, 0f), new Vector3(aABBProtrude * 2f, aABBThickness, aABBThickness)),
				new Bounds(new Vector3(0.5f, lowY, (0f - aABBThickness) / 2f + 0.5f), new Vector3(aABBProtrude * 2f, aABBThickness, aABBThickness)),
				new Bounds(new Vector3(0.5f, highY, aABBThickness / 2f - 0.5f), new Vector3(aABBProtrude * 2f, aABBThickness, aABBThickness)),
				new Bounds(new Vector3(0.5f, highY, 0f), new Vector3(aABBProtrude * 2f, aABBThickness, aABBThickness)),
				new Bounds(new Vector3(0.5f, highY, (0f - aABBThickness) / 2f + 0.5f), new Vector3(aABBProtrude * 2f, aABBThickness, aABBThickness))
			};
			RaycastHit hit = default(RaycastHit);
			// If any one low box is clear, there is no cover, so a gap along a third of the edge
			// is enough to deny it.
			for (int i = 0; i < 3; i++)
			{
				Vector3 center = groundPos + OrientCenter(probeBoxes[i].center, normalizedDir);
				Vector3 extents = OrientExtents(probeBoxes[i].extents, normalizedDir);
				if (!ClipsWithCover(center, extents))
				{
					return new CoverInfo
					{
						CoverType = CoverType.None,
						DirectionFromSource = normalizedDir
					};
				}
			}
			// No ray is cast on this path, so the hit is made up: 0.3 above the ground with an
			// upward normal.
			hit = new RaycastHit
			{
				point = groundPos + new Vector3(0f, 0.3f, 0f),
				normal = Vector3.up
			};
			CoverInfo result = new CoverInfo
			{
				Hit = hit,
				CoverType = CoverType.Low,
				DirectionFromSource = normalizedDir
			};
			// High cover needs all three high boxes blocked, and it is only checked once low cover
			// is confirmed.
			for (int j = 3; j < 6; j++)
			{
				Vector3 center = groundPos + OrientCenter(probeBoxes[j].center, normalizedDir);
				Vector3 extents = OrientExtents(probeBoxes[j].extents, normalizedDir);
				if (!ClipsWithCover(center, extents))
				{
					return result;
				}
			}
			return new CoverInfo
			{
				Hit = hit,
				CoverType = CoverType.High,
				DirectionFromSource = normalizedDir
			};
		}

		/// <summary>
		/// The direction is flattened to the XZ plane; a vertical or zero direction returns
		/// NoCover. The raycast path tests the high ray first, so a hit there wins over a low hit.
		/// For actorHeight 2, the rays start at 1.6 and 0.8 and reach CoverDetectionDistance.
		/// </summary>
		public CoverInfo GetCoverInfoInDirection(Vector3 groundPos, Vector3 dir, float actorHeight)
		{
			dir.y = 0f;
			if (dir.IsZero())
			{
				return CoverInfo.NoCover;
			}
			dir.Normalize();
			if (UseAABBCoverDetection)
			{
				return GetCoverInfoInDirectionAABB(groundPos, dir);
			}
			_castCache.LayerMask = UnityLayers.BlockingAll;
			_castCache.SingleResult = true;
			_castCache.MaxDistance = CoverDetectionDistance;
			_castCache.Ray.direction = dir;
			_castCache.Ray.origin = groundPos + Vector3.up * actorHeight * 0.8f;
			if (_castCache.Cast())
			{
				_castCache.Reset();
				return new CoverInfo
				{
					Hit = _castCache.Results[0].Hit,
					CoverType = CoverType.High,
					DirectionFromSource = dir
				};
			}
			_castCache.Ray.origin = groundPos + Vector3.up * actorHeight * 0.4f;
			if (_castCache.CastAndReset())
			{
				return new CoverInfo
				{
					Hit = _castCache.Results[0].Hit,
					CoverType = CoverType.Low,
					DirectionFromSource = dir
				};
			}
			return new CoverInfo
			{
				CoverType = CoverType.None,
				DirectionFromSource = dir
			};
		}

		/// <summary>
		/// With a tiled nav mesh, this reads the surface normal from that area set's node graph;
		/// otherwise it uses the base lookup. Calling base here, not the override, prevents endless
		/// recursion.
		/// </summary>
		public Vector3 GetNavNormalAtFromNav(Vector3 pos, NavAreas areas)
		{
			TiledNav tiledNav = INavMesh as TiledNav;
			if (tiledNav == null)
			{
				return base.GetNavNormalAt(pos, areas);
			}
			NodeAreas filter = new NodeAreas
			{
				AreaMask = areas.AreaMask
			};
			return tiledNav.GetNodeBuilder(areas).NodeGraph.GetSurfaceNormal(pos, filter, null);
		}

		public float GetNavHeightAtFromNav(Vector3 pos, NavAreas areas)
		{
			TiledNav tiledNav = INavMesh as TiledNav;
			if (tiledNav == null)
			{
				return base.GetNavHeightAt(pos, areas);
			}
			NodeAreas filter = new NodeAreas
			{
				AreaMask = areas.AreaMask
			};
			return tiledNav.GetNodeBuilder(areas).NodeGraph.GetSurfaceY(pos, filter, null);
		}

		/// <summary>
		/// Sends every base-class height and normal query through the tiled node graph when one
		/// exists.
		/// </summary>
		public override Vector3 GetNavNormalAt(Vector3 pos, NavAreas areas)
		{
			return GetNavNormalAtFromNav(pos, areas);
		}

		public override float GetNavHeightAt(Vector3 pos, NavAreas areas)
		{
			return GetNavHeightAtFromNav(pos, areas);
		}

		/// <summary>
		/// Each entry ends with ", ", including the last; there are no pending requests, it returns
		/// an empty string.
		/// </summary>
		private string DebugMapRequestsInfo()
		{
			string info = "";
			foreach (MapUpdateRequest mapUpdateRequest in _mapUpdateRequests)
			{
				info = info + mapUpdateRequest + ", ";
			}
			return info;
		}

		public override void WriteDebugInfo(TextWriter writer, string prefix)
		{
			base.WriteDebugInfo(writer, prefix);
			writer.WriteLine(prefix + "  Active map update requests: " + DebugMapRequestsInfo());
			// Projectile counts are written only when the list is not empty; the active count can
			// be lower than the total.
			if (ProjectilesInFlight.Count > 0)
			{
				writer.WriteLine(prefix + string.Format("  Active projectiles count: {0}", ProjectilesInFlight.Count((Projectile p) => p.IsActive)));
				writer.WriteLine(prefix + string.Format("  All projectiles count: {0}", ProjectilesInFlight.Count));
			}
		}
	}
}
