/*
 * Moves a Geoscape vehicle across the globe along a path of world positions and finds site-to-site
 * routes for it. Navigate cancels any current travel, builds a path that starts at the vehicle's
 * position, converts it into the globe collider's local space and starts navigation;
 * NavigateRoutine then walks each segment over game time, slerping the position, smoothing the
 * heading and shrinking the remaining range, and fires Arrived at each segment end. A path given
 * to SetContinuePath starts when the actor next enters play.
 */
using Base.Core;
using Base.Entities;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Levels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    /// <summary>
    /// Equality and hashing use only Pos, so two nodes at the same position but with different
    /// sites compare equal.
    /// </summary>
    public struct SitePathNode : IEquatable<SitePathNode>
    {
        public GlobePos Pos;
        public GeoSite Site;

        public bool Equals(SitePathNode other)
        {
            return Pos.Equals(other.Pos);
        }

        public override bool Equals(object obj)
        {
            return obj is SitePathNode && Equals((SitePathNode)obj);
        }

        public override int GetHashCode()
        {
            return Pos.GetHashCode();
        }
    }

    public class GeoNavComponent : NavigationComponent
    {
        [ConsoleVariable(Alias = "inf_fuel", Description = "[bool] Set infinite fuel for vehicles")]
        public static bool InfFuel = true;

        public GeoMap GeoMap => (GeoMap)Map;

        public Action<Vector3, bool> Arrived;

        public GeoVehicle Vehicle;

        private List<Vector3> _continuePath;
        private GeoSitePathfinder _sitePathfinder;
        private float _smoothRotationSpeed = 5;

        public void Init(GeoVehicle actor)
        {
            NavigationParent = actor.GeoLevel.SceneReferences.GlobeCollider.transform;
            // The vehicle comes from this game object, not from the parameter, which only supplies
            // the level's globe.
            Vehicle = GetComponent<GeoVehicle>();
            _smoothRotationSpeed = Vehicle.VehicleDef.SmoothRotationSpeed;
            _sitePathfinder = new GeoSitePathfinder(Vehicle);
        }

        public override Base.Levels.PathRequest CreatePathRequest()
        {
            return new GeoPathRequest(GeoMap);
        }

        protected override void CalculatePath(Vector3 dst)
        {
            CurrentPath.Clear();
			CurrentPath.Path.Add(new Base.Levels.PathNode()
			{
				Position = Vehicle.WorldPosition,
			});
			CurrentPath.Path.Add(new Base.Levels.PathNode
			{
				Position = dst
			});
			if (NavigationParent != null)
            {
                CurrentPath.Transform(NavigationParent.worldToLocalMatrix);
            }
            CurrentPath.Calculate();
        }

        protected void CalculatePath( List<Vector3> destinations )
        {
            CurrentPath.Clear();
            CurrentPath.Path.Add( new Base.Levels.PathNode( )
            {
                Position = Vehicle.WorldPosition
            } );
            CurrentPath.Path.AddRange( destinations
                .Select( d => new Base.Levels.PathNode
                {
                    Position = d
                } ) );
            if ( NavigationParent != null )
            {
                CurrentPath.Transform( NavigationParent.worldToLocalMatrix );
            }
            CurrentPath.Calculate( );
        }

        protected override IEnumerator<NextUpdate> NavigateRoutine(PlayingAction action)
        {
            Vehicle.Travelling = true; // make it look like vehicle is out of the base
            yield return NextUpdate.Seconds(5); // wait for effect to directions

            GeoPathRequest pathRequest = (GeoPathRequest)CurrentPath;
            for(int segmentIndex = 0; segmentIndex < pathRequest.PathSegments.Count; segmentIndex++)
            {
                Vehicle.Travelling = true;

                PathSegment segment = pathRequest.PathSegments[segmentIndex];
                EarthUnits distance = GeoMap.Distance(segment.Start, segment.End);

                // Travel time is the distance divided by the speed over 3600; for example a
                // distance of 1,000,000 at speed 500,000 gives 1,000,000 / 138.9 ≈ 7,200.
                TimeUnit totalTime = (TimeUnit)(distance.InMeters / (Vehicle.Stats.Speed.InMeters / 3600f));
                TimeUnit startTime = Vehicle.Timing.Now;

                // Range is deducted from its value at the segment start, so with 2,000 left and a
                // 1,000 segment it reads 1,750 at phase 0.25 and 1,000 on arrival.
                EarthUnits startRangeRemaining = Vehicle.RangeRemaining;
                Vehicle.InitiateTravelling();
                for (; ; )
                {
                    // Phase is the fraction of totalTime that has passed since startTime; the loop
                    // runs until it reaches 1.
                    float phase = totalTime.Ratio01(startTime, Vehicle.Timing.Now);
                    Vector3 pos = Vector3.Slerp(segment.Start, segment.End, phase);
                    Quaternion rotation = SpherePos.FromPos(Vector3.zero, pos, float.NaN).Rotation;
                    Vehicle.PivotTransform.localRotation = rotation;
                    if(phase < 1.0f)
                    {
                        // make a rotation towards target point
                        float heading = GetHeadingTowardsTarget(NavigationParent.TransformPoint(segment.End));
                        UpdateHeading(heading, false);
                    }
                    Vehicle.RangeRemaining = startRangeRemaining - distance * phase;
                    if (phase >= 1.0f)
                    {
                        break;
                    }
                    TimeUnit wait = startTime + totalTime - Vehicle.Timing.Now;
                    // When less than one frame's delta remains, the routine first waits exactly
                    // that long, so the next phase lands on the arrival time.
                    if (wait < Vehicle.Timing.Delta)
                    {
                        yield return NextUpdate.After(wait);
                    }
                    yield return NextUpdate.NextFrame; // wait for next cycle
                }

                if (Vehicle.RangeRemaining < EarthUnits.Zero)
                {
                    throw new Exception(string.Format("Vehicle arrived with negative remaining range - {0}!", Vehicle.RangeRemaining));
                }

                // continue_ tells Arrived listeners whether more segments follow; Travelling is
                // cleared before the call, so a handler sees the vehicle as stopped.
                bool continue_ = segmentIndex < pathRequest.PathSegments.Count - 1;
                Vehicle.Travelling = false;
                Arrived?.Invoke(NavigationParent.TransformPoint(segment.End), continue_);
            }

            yield break;
        }

        public IList<SitePathNode> FindPath(Vector3 src, Vector3 dst, out bool foundPath)
        {
            IList<SitePathNode> path = _sitePathfinder.FindPath(new GlobePos(src), new GlobePos(dst));
            // A path counts as found only if it is non-empty and ends exactly at the destination;
            // otherwise the partial or empty path is still returned.
            foundPath = path.Count > 0 && path[path.Count - 1].Pos == new GlobePos(dst);
            return path;
        }

        public void Navigate( List<Vector3> path )
        {
            CancelNavigation( );
            CalculatePath( path );
            StartNavigation( );
        }

        protected override void OnNavigateStart(PlayingAction action)
        {
            base.OnNavigateStart(action);
        }

        protected override void OnNavigateEnd(PlayingAction action)
        {
            base.OnNavigateEnd(action);
        }

        public override void CancelNavigation()
        {
            base.CancelNavigation();
            CurrentPath.Clear();
        }

        public void SetContinuePath(List<Vector3> path)
        {
            _continuePath = path;
        }

        public override void OnActorEnteredPlay(ActorComponent actor)
        {
            base.OnActorEnteredPlay(actor);

            // The stored path runs once and is then dropped, so a later entry into play does not
            // repeat it.
            if(_continuePath != null)
            {
                Navigate(_continuePath);
                _continuePath = null;
            }
        }

        /// <summary>
        /// Compares the plane through the globe centre, vehicle and target with the plane through
        /// the globe centre, vehicle and the globe's up axis; the angle between their normals,
        /// signed by how they turn about the centre-to-vehicle vector and then negated, is the
        /// heading in degrees from -180 to 180.
        /// </summary>
        private float GetHeadingTowardsTarget(Vector3 targetPos)
        {
            Vector3 tangent = Vehicle.WorldPosition - NavigationParent.position;
            Vector3 dir = targetPos - Vehicle.WorldPosition;

            // estimated heading towards target
            Vector3 normal = Vector3.Cross(tangent, dir).normalized;
            // compare with original heading
            Vector3 compNormal = Vector3.Cross(tangent, NavigationParent.up).normalized;
            float heading = -Vector3.Angle(normal, compNormal) * Mathf.Sign(Vector3.Dot(Vector3.Cross(normal, compNormal), tangent));

            return heading;
        }

        private bool UpdateHeading( float heading, bool instant )
        {
            // surfaceHeading is the surface's current z angle relative to the negated pivot z
            // angle, kept within -180 to 180 by DeltaAngle.
            float surfaceHeading = Mathf.DeltaAngle(
                -Vehicle.PivotTransform.localEulerAngles.z,
                Vehicle.Surface.localEulerAngles.z
            );

            Vector3 euler = Vehicle.Surface.localEulerAngles;
            euler.z = -Vehicle.PivotTransform.localEulerAngles.z;
            if (instant) 
                euler.z += heading;
            else
            {
                // Each frame turns a fraction delta × speed / 150 of the way toward the target;
                // with speed 5 and a delta of 1 that is 1/30, and LerpAngle clamps the fraction to
                // 1.
                surfaceHeading = Mathf.LerpAngle(surfaceHeading, heading, (float)Vehicle.Timing.Delta * _smoothRotationSpeed / 150f);
                euler.z += surfaceHeading;
            }

            Vehicle.Surface.localEulerAngles = euler;

            return instant || Mathf.DeltaAngle(heading, surfaceHeading) < 0.001f;
        }
    }
}
