/*
 * Answers navigation queries for a level, using an INavMesh component on the same object. At Awake
 * each NavWalkabilityData entry is resolved into nav settings and area masks. Most queries then
 * pick the entries whose walkable areas overlap the requested NavAreas and combine their layers,
 * slope or climb. As a level state listener, it queues a coroutine when loading starts that sets
 * the map bounds from the navigable root. Floor heights and normals come from CastFirstFloorAt on
 * the layers matched to the requested areas.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Entities;
using Base.Levels.Nav;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels
{
    [DefaultExecutionOrder( -60 )]
    public
    class NavMeshMap : BaseMap, ILevelStateListener
    {
        public static string NavigableRootPath = "/Environment/Navigable";
        public static string FakesPath         = "/Environment/Fake";
        public static string FakesPathAlt      = "/Environment/Fakes";

        GameObject _navigableRoot;
        /// <summary>
        /// Cached after the first GameObject.Find that succeeds; while the object is missing, every
        /// access searches again.
        /// </summary>
        public GameObject NavigableRoot
        {
            get
            {
                return _navigableRoot != null
                       ? _navigableRoot
                       : _navigableRoot = GameObject.Find( NavigableRootPath );
            }
        }

        public List<NavWalkabilityData> AgentWalkability;
        public LayerMask                FloorLayers;

        public INavMesh INavMesh { get; protected set; }

        protected virtual
        void Awake( )
        {
            // A missing list becomes empty, so the loops below and later queries simply find no
            // entries.
            if( AgentWalkability == null )
            {
                AgentWalkability = new List<NavWalkabilityData>();
            }

            // INavMesh must be fetched before InitWalkability, which resolves names through it.
            INavMesh = GetComponent<INavMesh>();
            InitWalkability();
        }

        public int LevelListenerPriority { get { return -150; } }
        public
        void OnLevelStateChanged( Level level, Level.State prevState, Level.State state )
        {
            if( state == Level.State.Loading )
            {
                // The coroutine runs inside Level's CallWaiters after the scenes have loaded, not
                // at the moment Loading is announced.
                level.WaitFor( BeforePlaying(), -800 );
            }
        }

        IEnumerator<NextUpdate> BeforePlaying( )
        {
            InitBounds();
            yield break;
        }

        protected
        virtual void InitBounds()
        {
            // Bounds still at their default value are taken from the navigable root; bounds set
            // earlier are kept.
            if( Bounds.IsDefaultValue() )
            {
                SetBounds( GetObjectBounds( NavigableRoot ) );
            }
        }

        protected void InitWalkability()
        {
            foreach( var walkabilityData in AgentWalkability )
            {
                walkabilityData.AgentNavSettings = INavMesh.GetNavSettings( walkabilityData.NavAgentName );
                walkabilityData.WalkableNavArea = INavMesh.GetNavAreas( walkabilityData.WalkableNavAreaNames );
            }
        }

        public LayerMask GetWalkableLayerMask( NavSettings settings )
        {
            // First throws if no entry has these settings, so callers must pass settings that came
            // from this map's walkability data.
            return AgentWalkability.First( w => w.AgentNavSettings.Equals( settings ) ).WalkableLayers;
        }

        public NavAreas GetWalkableNavAreas()
        {
            // Bitwise OR of every entry's walkable areas; with no entries the mask stays 0.
            var result = new NavAreas( 0u );
            foreach( NavWalkabilityData data in AgentWalkability )
            {
                result.AreaMask |= data.WalkableNavArea.AreaMask;
            }
            return result;
        }

        public LayerMask LayersForNavAreas( NavAreas areas )
        {
            LayerMask layers = 0;
            foreach( var data in AgentWalkability )
            {
                // Example: areas 0b0101 match an entry whose walkable area is 0b0001 but not one
                // with 0b0010, so only the first entry's layers are added. With no match the mask
                // is empty.
                if( ( areas.GetBitMask() & data.WalkableNavArea.GetBitMask() ) != 0 )
                {
                    layers |= data.WalkableLayers;
                }
            }
            return layers;
        }

        public float MaxSlopeForNavAreas( NavAreas areas )
        {
            // Largest slope among the matching entries; 0 when none match.
            float slope = 0;
            foreach( var data in AgentWalkability )
            {
                if( ( areas.GetBitMask() & data.WalkableNavArea.GetBitMask() ) != 0 )
                {
                    slope = Mathf.Max( slope, data.AgentNavSettings.AgentMaxSlope );
                }
            }
            return slope;
        }

        public float MaxClimbForNavAreas( NavAreas areas )
        {
            // Same selection as MaxSlopeForNavAreas, taking the largest climb; 0 when none match.
            var climb = 0f;
            foreach( var data in AgentWalkability )
            {
                if( ( areas.GetBitMask() & data.WalkableNavArea.GetBitMask() ) != 0 )
                {
                    climb = Mathf.Max( climb, data.AgentNavSettings.AgentClimb );
                }
            }
            return climb;
        }

        public
        virtual
        float GetNavHeightAt( Vector3 pos, NavAreas areas )
        {
            LayerMask floorLayers = LayersForNavAreas(areas);
            CastResult result = CastFirstFloorAt(pos, floorLayers);
            if (!result.IsValid)
            {
                // NaN means no floor was hit; callers must test it with float.IsNaN, since NaN
                // compares false with every value.
                return float.NaN;
            }
            return result.Point.y;
        }

        public
        virtual 
        Vector3 GetNavNormalAt( Vector3 pos, NavAreas areas )
        {
            LayerMask floorLayers = LayersForNavAreas(areas);
            CastResult result = CastFirstFloorAt(pos, floorLayers);
            if (!result.IsValid)
            {
                // Falls back to straight up when no floor was hit, unlike GetNavHeightAt, which
                // returns NaN.
                return Vector3.up;
            }
            return result.Normal;
        }

        public 
        Vector3 GetAverageNavNormalInArea( Vector3 pos, float radius, NavAreas areas, out float yAdjustment )
        {
            LayerMask floorLayers = LayersForNavAreas(areas);
            // Samples a square grid of floor casts at whole-unit offsets, each starting one unit
            // above pos. Example: radius 1.5 gives ceilRadius 1.01, so i and k take -1.01, -0.01
            // and 0.99, nine casts. Radius 0.5 gives 0.01 and a single cast at -0.01.
            float ceilRadius = Mathf.Floor(radius) + 0.01f;
            Vector3 averageNormal = Vector3.zero;
            Vector3 originNormal = Vector3.zero;

            int iterations = 0;
            for (float i = -ceilRadius; i < ceilRadius; i++)
            {
                for (float k = -ceilRadius; k < ceilRadius; k++)
                {
                    Vector3 start = pos + new Vector3(i, 1, k);
                    CastResult result = CastFirstFloorAt(start, floorLayers);
                    // A missed cast counts as an up normal, which pulls the average toward flat.
                    Vector3 normal = result.HitIsValid ? result.Normal : Vector3.up;
                    
                    iterations++;
                    averageNormal += normal;

                    // Only the offset -0.01 lies within 0.1 of zero, so that sample is taken as
                    // the centre normal.
                    if (Mathf.Abs(i) < 0.1f && Mathf.Abs(k) < 0.1f)
                    {
                        originNormal = normal;
                    }
                }
            }

            // The plain mean is returned without normalizing, so its length drops below 1 where
            // the normals disagree.
            averageNormal /= iterations;
            // Grows with the radius and with how far the centre normal is from the mean. All-up
            // normals give a dot of 1 and an adjustment of 0, and any radius below 1 gives 0.
            yAdjustment = radius < 1f ? 0f : (1f - Vector3.Dot(originNormal, averageNormal)) * radius * 2f;

            return averageNormal;
        }

        public 
        bool ValidPosition( Vector3 pos, NavAreas validAreas, float maxDist = .25f,
                            bool ignoreObstacles = false )
        {
            return INavMesh.ValidPosition( pos, validAreas, maxDist, ignoreObstacles );
        }

        public
        float ValidPositionDelta( NavSettings navSettings )
        {
            NavAreas navArea = AgentWalkability.First( w => w.AgentNavSettings.Equals(navSettings) ).WalkableNavArea;
            // The tolerance is at least a fifth of the agent radius. Example: radius 0.5 gives
            // 0.1, unless the mesh's minimum vertical delta is larger. First throws when no entry
            // has these settings.
            return Mathf.Max( INavMesh.MinPositionDelta( navArea ).y, navSettings.AgentRadius / 5f );
        }

        public
        bool ValidPosition( Vector3 position, NavAreas navAreas, NavSettings navSettings, float maxDist )
        {
            // The caller's maxDist can widen the tolerance but never shrink it below
            // ValidPositionDelta; obstacles are always considered.
            return ValidPosition( position, navAreas, Mathf.Max( ValidPositionDelta( navSettings ), maxDist ), false);
        }

        public 
        bool CanStandAt(Vector3 position, NavAreas navAreas, NavSettings navSettings, float maxDist, object shape, LayerMask actorLayerMask, ActorComponent actorToIgnore)
        {
            // Two checks: the point must be valid on the nav mesh, and then a cast of the given
            // shape at that position, against actor and walkable layers, must hit nothing.
            if (!ValidPosition(position, navAreas, navSettings, maxDist))
                return false;

            PhysicsCast cast = new PhysicsCast();
            cast.Shape = shape;
            cast.LayerMask = actorLayerMask | GetWalkableLayerMask(navSettings);
            cast.Ray.origin = position;
            // With an actor given, its hits are filtered out so it does not block its own spot;
            // the test uses Unity's object truth check.
            cast.FilterPredicate = actorToIgnore ? IgnoreActors(actorToIgnore) : null;
            return !cast.Cast();
        }

        public
        bool CanStandAt( NavMeshNavigationComponentDef navDef, PerceptionComponentDef perceptionDef, Vector3 pos )
        {
            // maxDist 0 makes ValidPositionDelta the tolerance. The perception capsule is cast
            // against ActorLayers with no actor ignored.
            bool validPosition = CanStandAt(
                pos, navDef.GetNavAreas(INavMesh), navDef.GetAgentSettings(INavMesh),
                0f, perceptionDef.GetCapsule(0f), ActorLayers, null
            );

            return validPosition;
        }
    }
}
