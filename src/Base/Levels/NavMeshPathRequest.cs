/*
 * Describes one path query on a NavMeshMap and holds its result as NavMeshPathNode corners.
 * Calculate answers a start equal to the destination with a one-node path and hands every other
 * request to the map's INavMesh. After either branch it runs the overridable PostprocessPath.
 * Segment i runs from Path[i] to Path[i+1] and uses the NavLink stored on Path[i]. The link
 * queries classify segments by that link's nav areas and by the height change between its nodes.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Base.Levels.Nav;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels
{
    [SuppressMessage( "ReSharper", "RedundantCheckBeforeAssignment" )]
    public
    class NavMeshPathRequest : PathRequest
    {
        public NavAreas NavAreas;
        public LayerMask FloorLayers = 0;
        public float FloorSnapDistance = 0.5f;
        public float MaxPathLength = float.PositiveInfinity;
        public bool UseAStar;
        public float DestinationRadius;
        public delegate bool PositionFilter( Vector3 pos );
        public PositionFilter PositionsInRadiusFilter;
        public INavCostFactorFuncs NavCostFactorFuncs { get; set; } = new DefaultNavCostFactorFuncs();
        public NavMeshMap NavMeshMap => (NavMeshMap)BaseMap;
        public INavMesh INavMesh => NavMeshMap.INavMesh;
        public virtual NavObstacle Obstacle => null;
        public virtual bool NavMeshPostProcessPath => true;

        public readonly List<FloodedPoint> FloodedPoints = new List<FloodedPoint>( 512 );
        
        public NavMeshPathRequest( NavAreas areaMask, NavMeshMap map ) : base( map )
        {
            NavAreas = areaMask;
        }

        public 
        NavLink GetLinkForSegment( int segment )
        {
            // Valid segments run from 0 to Count-2. Any index outside that range, including every
            // index on a one-node path, gives null instead of throwing. The other link queries
            // rely on this before they read Path[segment + 1].
            if( segment < 0 || segment >= Path.Count - 1 )
            {
                return null;
            }
            return ( (NavMeshPathNode)Path[segment] ).NavLink;
        }

        public
        void SetContents( IEnumerable<NavMeshPathNode> corners )
        {
            Path.Clear();
            // The path is emptied first, so an Invalid status leaves no nodes. Otherwise the
            // corners are added and UpdatePathDistances runs over them.
            if( Status == PathStatus.Invalid )
            {
                return;
            }
            Path.AddRange(corners);
            UpdatePathDistances();
            return;
        }

        protected
        virtual void PostprocessPath( )
        {
        }

        public override
        void Calculate()
        {
            // Start and destination within 1e-5 of each other skip the nav mesh and give a
            // complete one-node path at the destination.
            if( Utl.Equals( Src, Dst, 1e-5f ) )
            {
                NavMeshPathNode node = new NavMeshPathNode { Position = Dst };
                var list = new List<NavMeshPathNode> { node };
                SetContents( list );
                Status = PathStatus.Complete;
            }
            else
            {
                INavMesh.CalculatePath( this );
            }
            PostprocessPath();
        }

        public 
        Vector3 PointAtDistanceWithoutLink( float dist )
        {
            // A one-node path returns its only position for any distance.
            if( Path.Count == 1 )
            {
                return Path[0].Position;
            }
            // Points before links
            int i = this.SegmentAtDistance( dist );
            // When the distance falls on a link, the loop steps back over every directly preceding
            // link segment and returns the start node of the first one, so the result never lies
            // along a link.
            if( IsLink( i ) )
            {
                for( ; i > 0 && IsLink( i - 1 ) ; i-- )
                {
                }
                return Path[i].Position;
            }
            NavMeshPathNode prev = (NavMeshPathNode)Path[i];
            NavMeshPathNode next = (NavMeshPathNode)Path[i + 1];
            float dl = next.CumulativeDistance - prev.CumulativeDistance;
            // Example: prev at cumulative 2, next at 6 and dist 3 give lerp 0.25. A zero-length
            // segment returns prev's position.
            float lerp = dl > 1e-5f ? ( dist - prev.CumulativeDistance ) / dl : 0;
            return Vector3.Lerp( prev.Position, next.Position, lerp );
        }
        
        #region Link detection
        public bool IsLink( int segment )
        {
            return GetLinkForSegment( segment ) != null;
        }
        public bool IsJumpLink( int segment )
        {
            NavLink link = GetLinkForSegment( segment );
            if( link != null )
            {
                // The link's areas must include the one named Jump, which is looked up from
                // INavMesh on each call.
                return link.GetValidAreas().Contains( INavMesh.GetNavAreas( "Jump" ) );
            }
            return false;
        }
        public bool IsClimbLowLink( int segment )
        {
            NavLink link = GetLinkForSegment( segment );
            if( link != null )
            {
                return link.GetValidAreas().Contains( INavMesh.GetNavAreas( "LowObstacle" ) );
            }
            return false;
        }
        public bool IsClimbDownLowObjectLink( int segment )
        {
            // A low-obstacle link counts as climbing down when node height falls by more than 0.1,
            // and as climbing up (below) when it rises by more than 0.1; smaller changes count as
            // neither.
            return IsClimbLowLink( segment ) && ( Path[segment + 1].Position - Path[segment].Position ).y < -0.1f;
        }
        public bool IsClimbUpLowObjectLink( int segment )
        {
            return IsClimbLowLink( segment ) && ( Path[segment + 1].Position - Path[segment].Position ).y > 0.1f;
        }

        public bool IsPotentialJumpOverLink( int segment )
        {
            if( GetLinkForSegment( segment ) != null )
            {
                Vector3 vec = Path[segment + 1].Position - Path[segment].Position;
                // Any link with a height change above -0.1 and below 0.4 qualifies, whatever its
                // areas.
                return vec.y > -0.1f && vec.y < 0.4f;
            }
            return false;
        }
        public bool IsPotentialClimbLink( int segment )
        {
            NavLink link = GetLinkForSegment( segment );
            if( link != null )
            {
                Vector3 vec = link.GetEnd() - link.GetStart();
                float maxClimbHeight = 2f;
                // Uses the link's own endpoints and compares squares in place of an absolute
                // value. Example: a drop of 2.5 gives 6.25 > 4, so steep descents count as well as
                // ascents.
                return (vec.y * vec.y > maxClimbHeight * maxClimbHeight);
            }
            return false;
        }
        public bool IsJumpOverLowWall( int segment )
        {
            return IsJumpLink( segment );
        }
        public bool IsJumpOverLowObstacle( int segment )
        {
            if( IsJumpLink( segment ) )
            {
                Vector3 diff = Path[segment + 1].Position - Path[segment].Position;
                float maxDist = 1.8f;
                // Example: a jump link whose nodes are 2 apart gives 4 > 3.24 and counts; nodes
                // 1.5 apart give 2.25 and do not.
                return diff.sqrMagnitude > maxDist * maxDist;
            }
            return false;
        }
        private bool PointsUp( int segment )
        {
            Vector3 prev = Path[segment].Position;
            // Only a strictly higher end counts, so a level segment does not point up.
            return Path[segment + 1].Position.y - prev.y > 0;
        }
        public bool IsClimbDownLink( int segment )
        {
            NavLink link = GetLinkForSegment( segment );
            if( link != null )
            {
                NavAreas links = link.GetValidAreas();
                if ( links.Contains( INavMesh.GetNavAreas( "ClimbLadder" ) )
                    || links.Contains( INavMesh.GetNavAreas( "RoofDrop" ) )
                    || links.Contains( INavMesh.GetNavAreas( "LowObstacleRoofDrop" ) )
                    || links.Contains( INavMesh.GetNavAreas( "DropOneLevelMedMonster" ) )
                    )
                {
                    // ClimbLadder is in both this list and IsClimbUpLink's, so direction alone
                    // decides; a level ladder segment counts as climbing down.
                    return !PointsUp( segment );
                }
            }
            return false;
        }
        public bool IsClimbUpLink( int segment )
        {
            NavLink link = GetLinkForSegment( segment );
            if( link != null )
            {
                NavAreas links = link.GetValidAreas();
                if ( links.Contains( INavMesh.GetNavAreas( "ClimbLadder" ) )
                    || links.Contains( INavMesh.GetNavAreas( "JumpUpOneLevel" ) )
                    || links.Contains( INavMesh.GetNavAreas( "JumpOneLevelMedMonster" ) )
                    )
                {
                    return PointsUp( segment );
                }
            }
            return false;
        }
        #endregion
    }
}
