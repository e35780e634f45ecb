/*
 * Keeps a registry of a level's actor components and answers spatial queries against the level's
 * physics. SetBounds stores the map bounds, rebuilds an axis-aligned box from them and raises
 * MapBoundsUpdatedEvent with the old and new values. The first-floor, first-roof and clear-line
 * queries all reuse one shared PhysicsCast and rewrite its settings on each call, while
 * CastAllFloorsAt builds its own cast. Static helpers merge object bounds, gather colliders in a
 * volume with a running CRC32 over them, toggle a search trigger box and build hit filters that
 * skip given actors. CastCommand<T> runs Unity's batched cast jobs and re-runs raycasts whose hit
 * slots all filled, with double the capacity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Entities;
using Base.Utils;
using Base.Utils.Maths;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Base.Levels
{
    public class BaseMap : MonoBehaviour, IDebugInfoWriter
    {
        /// <summary>
        /// The setter is protected, so a subclass can assign Bounds directly, which skips the
        /// BoundsBox rebuild and the event that SetBounds performs.
        /// </summary>
        public Bounds Bounds { get; protected set; }
        public Box BoundsBox { get; protected set; }
        public delegate void MapBoundsUpdatedHandler(Bounds prevBounds, Bounds newBounds);
        public event MapBoundsUpdatedHandler MapBoundsUpdatedEvent;
        public LayerMask ActorLayers;
        /// <summary>
        /// Shared by CastFirstFloorAt, CastFirstRoofAt and CheckClearLine, each of which overwrites
        /// the settings it uses before casting instead of allocating a new cast.
        /// </summary>
        protected PhysicsCast _castCache = new PhysicsCast();
        public UnityTag ActorsTag = new UnityTag("Actor");

        /// <summary>
        /// Changed only through RegisterActor and UnregisterActor and emptied by CleanupMap;
        /// GetActors walks it lazily, so registering or unregistering while that enumeration is
        /// running makes the List enumerator throw InvalidOperationException.
        /// </summary>
        private readonly List<ActorComponent> _actors = new List<ActorComponent>();
        /// <summary>
        /// Looked up by the actor's concrete runtime type in SetActorRootParent.
        /// </summary>
        private readonly Dictionary<Type, GameObject> _rootGameObjectsByActorType = new Dictionary<Type, GameObject>();
        /// <summary>
        /// Get the next Unique ID for temp map actors with no actor ID of their own
        /// </summary>
        public int NextSpawnedActorID => _spawnedActorID++;
        /// <summary>
        /// Post-incremented by NextSpawnedActorID, so the first read returns 1, the next 2, and so
        /// on; every read of the property uses up an ID.
        /// </summary>
        private int _spawnedActorID = 1;

        /// <summary>
        /// The previous bounds are captured before the overwrite so handlers receive both; the box
        /// uses an identity rotation, so it stays axis-aligned like Bounds.
        /// </summary>
        public void SetBounds(Bounds bounds)
        {
            Bounds prevBounds = Bounds;
            Bounds = bounds;
            BoundsBox = Box.FromCenterExtents(Bounds.center, Bounds.extents, Quaternion.identity);
            MapBoundsUpdatedEvent?.Invoke(prevBounds, Bounds);
        }

        /// <summary>
        /// List.Add accepts duplicates, so registering the same actor twice makes GetActors yield
        /// it twice.
        /// </summary>
        public virtual void RegisterActor(ActorComponent actor)
        {
            _actors.Add(actor);
        }

        /// <summary>
        /// Removes only the first matching entry and does nothing when the actor is not registered.
        /// </summary>
        public virtual void UnregisterActor(ActorComponent actor)
        {
            _actors.Remove(actor);
        }

        /// <summary>
        /// The root path is the type name plus "s", so an actor of type Soldier is placed under
        /// "/Soldiers"; passing true to SetParent keeps the actor's world position and rotation.
        /// </summary>
        public virtual void SetActorRootParent(ActorComponent actorComponent)
        {
            Type actorType = actorComponent.GetType();
            if (!_rootGameObjectsByActorType.TryGetValue(actorType, out GameObject root))
            {
                root = UnityUtil.FindOrCreate($"/{actorType.Name}" + "s", true);
            }
            
            actorComponent.transform.SetParent(root.transform, true);
        }

        /// <summary>
        /// Lazy: the `as T` test also accepts subclasses of T, and a null predicate accepts every
        /// actor of that type.
        /// </summary>
        public IEnumerable<T> GetActors<T>(Func<T, bool> predicate = null) where T : ActorComponent
        {
            foreach (ActorComponent actor in _actors)
            {
                T typedActor = actor as T;
                if (typedActor != null)
                {
                    if (predicate == null || predicate.Invoke(typedActor))
                    {
                        yield return typedActor;
                    }
                }
            }
        }

        /// <summary>
        /// Searches the scene by tag rather than the registry, so unregistered actors appear too; a
        /// tagged active object with no ActorComponent in its hierarchy yields null.
        /// </summary>
        public IEnumerable<ActorComponent> FindAllActors()
        {
            return GameObject.FindGameObjectsWithTag(ActorsTag).Where(go => go.activeInHierarchy).Select(go =>
                go.GetComponentInChildren<ActorComponent>());
        }
        

        /// <summary>
        /// Only empties the registry; the actors' GameObjects are left as they are.
        /// </summary>
        public virtual void CleanupMap()
        {
            _actors.Clear();
        }
        
        /// <summary>
        /// Casts straight down with unlimited distance, keeps one result sorted by distance and
        /// applies the predicate, so the nearest accepted hit is returned; a miss returns a default
        /// CastResult, which callers must tell apart from a hit.
        /// </summary>
        public CastResult CastFirstFloorAt(Vector3 castPos, LayerMask layerMask, Func<CastResult, bool> predicate = null)
        {
            _castCache.LayerMask = layerMask;
            _castCache.Ray.origin = castPos;
            _castCache.Ray.direction = Vector3.down;
            _castCache.MaxDistance = Mathf.Infinity;
            _castCache.SingleResult = true;
            _castCache.SetOrderByDistance();
            _castCache.FilterPredicate = predicate;
            if (!_castCache.CastAndReset())
            {
                return new CastResult();
            }

            return _castCache.Results[0];
        }
        
        /// <summary>
        /// Same as CastFirstFloorAt, but the ray points up to find the nearest surface overhead.
        /// </summary>
        public CastResult CastFirstRoofAt(Vector3 castPos, LayerMask layerMask, Func<CastResult, bool> predicate = null)
        {
            _castCache.LayerMask = layerMask;
            _castCache.Ray.origin = castPos;
            _castCache.Ray.direction = Vector3.up;
            _castCache.MaxDistance = Mathf.Infinity;
            _castCache.SingleResult = true;
            _castCache.SetOrderByDistance();
            _castCache.FilterPredicate = predicate;
            if (!_castCache.CastAndReset())
            {
                return new CastResult();
            }

            return _castCache.Results[0];
        }

        /// <summary>
        /// Returns true when nothing on layerMask lies on the src-to-dst segment.
        /// </summary>
        public bool CheckClearLine(Vector3 src, Vector3 dst, int layerMask)
        {
            _castCache.LayerMask = layerMask;
            _castCache.SetLine(src, dst);
            return !_castCache.CastAndReset();
        }

        /// <summary>
        /// Uses its own PhysicsCast, because this iterator yields between reads of its results and
        /// the shared cast could be reconfigured by another query in the meantime.
        /// </summary>
        public IEnumerable<CastResult> CastAllFloorsAt(Vector3 castPos, LayerMask layerMask, Func<CastResult, bool> predicate = null, float verticalClearance = 0.3f)
        {
            PhysicsCast cast = new PhysicsCast();
            cast.LayerMask = layerMask;
            cast.Ray.origin = castPos;
            cast.Ray.direction = Vector3.down;
            cast.MaxDistance = Mathf.Infinity;
            cast.SingleResult = false;
            cast.SetOrderByDistance();
            cast.FilterPredicate = predicate;
            if (!cast.Cast())
            {
                yield break;
            }

            // Hits arrive ordered by distance, so the first is the highest surface under castPos
            // and is always yielded.
            Vector3 previousPoint = cast.Results[0].Point;
            yield return cast.Results[0];

            for (int i = 1; i < cast.Results.Count; i++)
            {
                Vector3 pt = cast.Results[i].Point;

                // A hit is kept only if it lies at least verticalClearance below the last kept
                // hit. With clearance 0.3 and hits at y = 10, 9.8, 9.5, 5: 10 is kept, 9.8 is
                // skipped (10.1 > 10), 9.5 is kept (9.8 ≤ 10) and 5 is kept.
                if (pt.y + verticalClearance > previousPoint.y) continue;

                previousPoint = pt;
                yield return cast.Results[i];
            }
        }
        
        /// <summary>
        /// Concatenates the per-position results in input order, and each position gets its own
        /// cast.
        /// </summary>
        public IEnumerable<CastResult> CastAllFloorsAt(IEnumerable<Vector3> positions, LayerMask layerMask, Func<CastResult, bool> castPredicate = null, float verticalClearance = 0.3f)
        {
            foreach (Vector3 castPos in positions)
            {
                foreach (CastResult castResult in CastAllFloorsAt(castPos, layerMask, castPredicate, verticalClearance))
                {
                    yield return castResult;
                }
            }
        }


        /// <summary>
        /// Returns a default Bounds, centred at the origin with zero size, for a null object or for
        /// one with no renderer, collider or terrain.
        /// </summary>
        public static Bounds GetObjectBounds(GameObject obj)
        {
            if (obj == null)
            {
                return new Bounds();
            }
            
            Bounds totalBounds = new Bounds();
            bool needInit = true;
            
            Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in renderers)
            {
                // The first bounds found replaces the default rather than being encapsulated into
                // it; otherwise the result would be stretched to include the origin.
                if(needInit) { totalBounds = rend.bounds; needInit = false; }
                else { totalBounds.Encapsulate(rend.bounds); }
            }
            
            Collider[] colliders = obj.GetComponentsInChildren<Collider>();
            foreach (Collider col in colliders)
            {
                if(needInit) { totalBounds = col.bounds; needInit = false; }
                else { totalBounds.Encapsulate(col.bounds); }
            }
            
            Terrain[] terrainCols = obj.GetComponentsInChildren<Terrain>();
            foreach (Terrain terr in terrainCols)
            {
                // terrainData.bounds is relative to the terrain, so it is shifted by the terrain's
                // world position; rotation and scale are not applied.
                Bounds terrainBounds = terr.terrainData.bounds;
                terrainBounds.center += terr.transform.position;
                if(needInit) { totalBounds = terrainBounds; needInit = false; }
                else { totalBounds.Encapsulate(terrainBounds); }
            }
            
            return totalBounds;
        }

        /// <summary>
        /// The layer test checks one bit: a collider on layer 8 gives 1 &lt;&lt; 8 = 256 and passes
        /// only if that bit is set in layerMask. filter is called directly, so it must not be null,
        /// and the query runs lazily.
        /// </summary>
        public static IEnumerable<Collider> GetCollidersInBounds(Transform root, Bounds bounds, LayerMask layerMask,
            Predicate<Collider> filter)
        {
            return root.GetComponentsInChildrenStable<Collider>()
                .Where(c => ((1 << c.gameObject.layer) & layerMask) != 0 && c.bounds.Intersects(bounds) && filter(c));
        }

        /// <summary>
        /// Folds the name, full type name, layer and world bounds into the running checksum in a
        /// fixed order, so moving, renaming or relayering a collider changes the value.
        /// </summary>
        public static uint ComputeColliderCrc32(uint crc32, Collider col)
        {
            Type colType = col.GetType();
            crc32 = Crc32.Compute(crc32, col.name);
            crc32 = Crc32.Compute(crc32, colType.FullName);
            crc32 = Crc32.Compute(crc32, col.gameObject.layer);
            crc32 = Crc32.Compute(crc32, col.bounds);
            return crc32;
        }

        public static List<Collider> GetCollidersInBoundsWithCrc32(Transform root, Bounds bounds, LayerMask layerMask,
            Predicate<Collider> filter, ref uint crc32)
        {
            // Materialised first, so the returned list and the checksum describe the same set of
            // colliders.
            List<Collider> colliders = GetCollidersInBounds(root, bounds, layerMask, filter).ToList();
            // The query bounds and mask are hashed before the colliders, and the colliders in
            // enumeration order, so the same colliders found in another order give a different
            // value; passing crc32 by ref lets callers chain several queries into one checksum.
            crc32 = Crc32.Compute(crc32, bounds);
            crc32 = Crc32.Compute(crc32, (int)layerMask);

            foreach (Collider col in colliders)
            {
                crc32 = ComputeColliderCrc32(crc32, col);
            }

            return colliders;
        }

        /// <summary>
        /// Reuses or creates a child named "SearchableTrigger" and gives it a trigger BoxCollider
        /// on the given layer, sized from worldBound or, when none is given, from GetObjectBounds.
        /// </summary>
        public static void MakeSearchable(GameObject go, bool searchable, UnityLayer layer, Bounds? worldBound = null)
        {
            if (searchable)
            {
                GameObject triggerGo = UnityUtil.FindOrCreateTransform(go, "SearchableTrigger").gameObject;
                triggerGo.layer = layer.Index;
                triggerGo.SetActive(true);
                triggerGo.transform.rotation = Quaternion.identity;
                BoxCollider col = triggerGo.GetComponent<BoxCollider>();
                if (col == null)
                {
                    col = triggerGo.AddComponent<BoxCollider>();
                }
                col.isTrigger = true;
                
                if (!worldBound.HasValue)
                {
                    worldBound = GetObjectBounds(go);
                }
                col.center = worldBound.Value.center;
                col.size = worldBound.Value.size;
            }
            else
            {
                // Turning search off only deactivates the child, so a later call can reuse it and
                // its collider.
                Transform triggerGo = go.transform.Find("SearchableTrigger");
                if (triggerGo != null)
                {
                    triggerGo.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The returned filter keeps a hit (true) unless the nearest ActorComponent above the hit
        /// collider is one of the given actors; hits on colliders with no ActorComponent parent are
        /// always kept.
        /// </summary>
        public static Func<CastResult, bool> IgnoreActors(params ActorComponent[] actors)
        {
            return r =>
            {
                ActorComponent rActor = r.Collider.GetComponentInParent<ActorComponent>();
                if (rActor == null) return true;
                
                for (int i = 0; i < actors.Length; i++)
                {
                    if (rActor == actors[i]) return false;
                }

                return true;
            };
        }
        
        /// <summary>
        /// Uses the runtime type name so subclasses are labelled correctly; detail lines are
        /// indented two spaces past prefix.
        /// </summary>
        public virtual void WriteDebugInfo(System.IO.TextWriter writer, string prefix)
        {
            writer.WriteLine(prefix + "[" + GetType().Name + "]");
            writer.WriteLine(prefix + "  Bounds: " + Bounds);
            writer.WriteLine(prefix + "  Box: " + BoundsBox);
        }
    }
    
    /// <summary>
    /// T must be RaycastCommand, SpherecastCommand, CapsulecastCommand or BoxcastCommand; any other
    /// type makes the static constructor throw, which surfaces as a TypeInitializationException the
    /// first time the type is used.
    /// </summary>
    public class CastCommand<T> : IDisposable where T : struct
    {
        /// <summary>
        /// Used as the batch size for ScheduleBatch and, negated, as the default
        /// maxResultsPerRequest of Cast.
        /// </summary>
        private const int MinCommandsPerJob = 16;
        /// <summary>
        /// Temp allocations are meant to be short-lived, so the results must be read and the
        /// instance disposed soon after Cast runs.
        /// </summary>
        private const Allocator UsedAllocator = Allocator.Temp;
        
        private NativeArray<T> _requests;
        private NativeArray<RaycastHit> _results;
        private CastCommand<T> _overflowCast;
        /// <summary>
        /// When true, Dispose also frees _requests; the overflow instances created by Cast own
        /// their input arrays this way.
        /// </summary>
        private bool _ownInput;

        private static ScheduleCastDelegate _scheduleCast;
        private static DoubleMaxHitsDelegate _doubleMaxHits;
        
        private delegate JobHandle ScheduleCastDelegate(NativeArray<T> requests, NativeArray<RaycastHit> results);
        private delegate T DoubleMaxHitsDelegate(T command);

        /// <summary>
        /// Runs once for each closed type, so the type checks happen once rather than on every
        /// Cast.
        /// </summary>
        static CastCommand()
        {
            _scheduleCast = GetScheduleCastDelegate();
            _doubleMaxHits = GetDoubleMaxHitsDelegate();
        }
        public CastCommand(NativeArray<T> requests, bool ownInput)
        {
            _requests = requests;
            _ownInput = ownInput;
        }

        public void Dispose()
        {
            if (_ownInput)
            {
                _requests.Dispose();
            }
            _results.Dispose();
            _overflowCast?.Dispose();
        }
        
        private static JobHandle ScheduleRaycast(NativeArray<T> requests, NativeArray<RaycastHit> results)
        {
            // A NativeArray<T> cannot be converted straight to NativeArray<RaycastCommand>, so it
            // goes through object; the unboxing only succeeds because GetScheduleCastDelegate
            // picked this scheduler for the matching T.
            return RaycastCommand.ScheduleBatch((NativeArray<RaycastCommand>)(object)requests, results, MinCommandsPerJob, new JobHandle());
        }
        
        private static JobHandle ScheduleSpherecast(NativeArray<T> requests, NativeArray<RaycastHit> results)
        {
            return SpherecastCommand.ScheduleBatch((NativeArray<SpherecastCommand>)(object)requests, results, MinCommandsPerJob, new JobHandle());
        }
        
        private static JobHandle ScheduleCapsulecast(NativeArray<T> requests, NativeArray<RaycastHit> results)
        {
            // The requests are handed to the capsule cast scheduler.
            return CapsulecastCommand.ScheduleBatch((NativeArray<CapsulecastCommand>)(object)requests, results, MinCommandsPerJob, new JobHandle());
        }
        
        private static JobHandle ScheduleBoxcast(NativeArray<T> requests, NativeArray<RaycastHit> results)
        {
            return BoxcastCommand.ScheduleBatch((NativeArray<BoxcastCommand>)(object)requests, results, MinCommandsPerJob, new JobHandle());
        }

        private static ScheduleCastDelegate GetScheduleCastDelegate()
        {
            if (typeof(T) == typeof(RaycastCommand))
            {
                return ScheduleRaycast;
            }

            if (typeof(T) == typeof(SpherecastCommand))
            {
                return ScheduleSpherecast;
            }

            if (typeof(T) == typeof(CapsulecastCommand))
            {
                return ScheduleCapsulecast;
            }

            if (typeof(T) == typeof(BoxcastCommand))
            {
                return ScheduleBoxcast;
            }

            throw new NotImplementedException("Unknown cast command");
        }
        
        /// <summary>
        /// Doubles the per-command hit capacity, for example maxHits 16 becomes 32, before the
        /// command is cast back to T.
        /// </summary>
        private static T DoubleMaxHitsRaycast(T cmd)
        {
            RaycastCommand rayCmd = cmd.Cast<RaycastCommand, T>();
            rayCmd.maxHits *= 2;
            return rayCmd.Cast<T, RaycastCommand>();
        }
        
        /// <summary>
        /// Only raycasts have a doubling function; for every other command type this returns null.
        /// </summary>
        private static DoubleMaxHitsDelegate GetDoubleMaxHitsDelegate()
        {
            if (typeof(T) == typeof(RaycastCommand))
            {
                return DoubleMaxHitsRaycast;
            }

            return null;
        }
        
        /// <summary>
        /// Stops at the first slot with a null collider, which marks an unused slot, so a request
        /// with 3 hits in slots 32 to 47 yields only 3 results.
        /// </summary>
        private static IEnumerable<RaycastHit> ResultSlice(NativeArray<RaycastHit> results, int start, int end)
        {
            for (int i = start; i < end; i++)
            {
                if (results[i].collider == null)
                {
                    yield break;
                }
                
                yield return results[i];
            }
        }

        /// <summary>
        /// Execute the batched cast command, and return an IEnumerable of results for each batched command.
        /// Raycasts can overflow, and when they do, an extra job is run to fetch the full results
        /// for those overflowing commands only. Raycasts that didn't overflow will have less results
        /// than expected. In that case, their returned IEnumerable will stop immediately as soon
        /// as an invalid hit is read. As a whole, the only overly slow enumeration is in the case of
        /// an overflow, which will resolve quickly for sufficiently small numbers of max results.
        /// </summary>
        /// <param name="maxResultsPerRequest">Raycast command's maxResults. If less than zero, the command will automatically
        /// iterate and re-run without any failed commands (where the readback overflowed i.e. there were more
        /// valid results than there was space to output the hits). If greater than -MinCommandsPerJob, the
        /// Unity Job System will generate an assert from crazy minor overflow.</param>
        public IEnumerable<IEnumerable<RaycastHit>> Cast(int maxResultsPerRequest = -MinCommandsPerJob)
        {
            // Cast is an iterator, so nothing is scheduled until enumeration begins. The buffer
            // holds |max| slots per request: 10 requests with the default -16 give 160 slots, and
            // request i uses slots i*16 to i*16+15. The inner enumerables read this buffer lazily,
            // so they must be consumed before Dispose.
            int maxResPositive = Mathf.Abs(maxResultsPerRequest);
            _results = new NativeArray<RaycastHit>(_requests.Length * maxResPositive, UsedAllocator);
            JobHandle handle = _scheduleCast(_requests, _results);
            // Blocks until the job finishes, so the results can be read right away.
            handle.Complete();

            List<int> overflowing = null;
            IEnumerable<IEnumerable<RaycastHit>> overflowResults = null;
            
            // A negative value turns on the overflow check and re-run; a positive value uses a
            // fixed capacity with no retry.
            if (maxResultsPerRequest < 0)
            {
                // Find how many raycasts overflowed
                for (int i = 0; i < _requests.Length; i++)
                {
                    int resultStart = i * -maxResultsPerRequest;
                    // Subtracting the negative value adds the capacity, so with -16 request 2
                    // covers slots 32 to 47.
                    int end = resultStart - maxResultsPerRequest;

                    int j = resultStart;
                    for (; j < end; j++)
                    {
                        if (_results[j].collider == null)
                        {
                            break;
                        }
                    }
                    
                    // When no slot was empty every slot is filled, so more hits may have been
                    // dropped; a request with exactly that many hits is treated the same way.
                    if (j >= end)
                    {
                        overflowing ??= new List<int>();
                        overflowing.Add(i);
                    }
                }
                
                // Repeat the raycast commands, with double the max result limit
                if (overflowing != null)
                {
                    // Holds only the overflowing requests, in ascending index order, each with its
                    // maxHits doubled.
                    NativeArray<T> overflowInput = new NativeArray<T>(overflowing.Count, UsedAllocator);
                    
                    int overflowResultIdx = 0;
                    foreach (int overflowId in overflowing)
                    {
                        overflowInput[overflowResultIdx] = _doubleMaxHits(_requests[overflowId]);
                        overflowResultIdx++;
                    }
                    
                    // The child owns this array and is disposed through _overflowCast; its
                    // capacity doubles at each level, -16 to -32 to -64, until no request fills
                    // its slots.
                    _overflowCast = new CastCommand<T>(overflowInput, true);
                    overflowResults = _overflowCast.Cast(maxResultsPerRequest * 2);
                }
            }

            using IEnumerator<IEnumerable<RaycastHit>> overflowEnumerator = overflowResults?.GetEnumerator();
            // overflowing is in ascending order, so nextOverflow moves through it in step with i,
            // and each overflowing request takes the next entry from the child's results.
            int nextOverflow = 0;
            for (int i = 0; i < _requests.Length; i++)
            {
                if (overflowing != null && nextOverflow < overflowing.Count
                                        && i == overflowing[nextOverflow])
                {
                    overflowEnumerator.MoveNext();
                    yield return overflowEnumerator.Current;
                    nextOverflow++;
                }
                else
                {
                    // Requests that did not overflow read their own slice of the buffer directly.
                    int start = i * maxResPositive;
                    yield return ResultSlice(_results, start, start + maxResPositive);
                }
            }
        }
    }
}
