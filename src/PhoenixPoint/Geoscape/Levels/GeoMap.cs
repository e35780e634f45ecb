/*
 * Keeps the geoscape's lists of vehicles, sites and scanners as actors register and unregister.
 * Sites are further split into active and inactive lists and a per-type index of active sites. The
 * map re-raises each site's change events as map-level events, so listeners can subscribe once on
 * the map. Static helpers answer spatial queries on the globe: overlap spheres find actors within
 * a surface distance, arc length gives distances, and raycasts through the globe pick objects
 * under a point. As a level state listener, the map loads its container transforms while the level
 * loads and takes the level controller once it is loaded, which the mist and picking methods need.
 */
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Base.Core;
using Base.Entities;
using Base.Levels;
using Base.Utils;

namespace PhoenixPoint.Geoscape.Levels
{
    public class GeoMap : BaseMap, ILevelStateListener
    {
        // These transforms contain geoscape actors: sites, vehicles, etc
        // We assign them in GeoMap.LoadSceneReferences
        public Transform          SitesRoot;
        public Transform          VehiclesRoot;
        public Transform          OthersRoot;
        
        /// <summary>
        /// AllSites holds every registered site whatever its state; ActiveSites and InactiveSites
        /// split it by IsActiveSite at registration, and owner changes move sites between those
        /// two.
        /// </summary>
        public IList<GeoSite> AllSites { get; } = new List<GeoSite>();
        public IList<GeoSite> ActiveSites { get; } = new List<GeoSite>();
        public IList<GeoSite> InactiveSites { get; } = new List<GeoSite>();
        public IList<GeoVehicle> Vehicles { get;} = new List<GeoVehicle>();

        public IList<GeoScanner> Scanners { get; } = new List<GeoScanner>();

        /// <summary>
        /// Only active sites are indexed here: inactive sites are left out at registration and
        /// removed when their owner becomes inactive.
        /// </summary>
        public EnumLists<GeoSiteType, GeoSite> SitesByType { get; } = new EnumLists<GeoSiteType, GeoSite>();

        /// <summary>
        /// Each of these events re-raises the matching per-site event for every registered site,
        /// with the site passed as the first argument.
        /// </summary>
        public event GeoSite.SiteChangedFullEventHandler<GeoFaction> SiteOwnerChanged;
        public event GeoSite.SiteChangedEventHandler<GeoSiteAddonDef, bool> SiteAddonsChanged;
        public event GeoSite.SiteChangedEventHandler<GeoFaction> SiteInspectedChanged;
        public event GeoSite.SiteChangedEventHandler<GeoFaction> SiteVisibilityChanged;
        public event GeoSite.SiteChangedEventHandler<GeoFaction> SiteFirstTimeVisited;
        public event GeoSite.SiteChangedEventHandler<GeoMission> SiteMissionStarted;
        public event GeoSite.SiteChangedEventHandler<GeoMission> SiteMissionEnded;
        public event GeoSite.SiteChangedEventHandler SiteStateChanged;
        public event GeoSite.SiteChangedEventHandler<ResourcePack> SiteProductionChanged;
        public event GeoSite.SiteChangedEventHandler SiteRemoved;
        public event GeoSite.SiteChangedEventHandler SiteAdded;

        /// <summary>
        /// Null until OnLevelLoaded runs, so the mist queries and picking methods must not be
        /// called before the level has loaded.
        /// </summary>
        private GeoLevelController _level;

        public List<MistRepeller> MistRepellers { get; private set; } = new List<MistRepeller>();

        /// <summary>
        /// Returns false when the level has no mist render component.
        /// </summary>
        public bool IsSiteInMistRepeller(GeoSite site)
        {
            return _level.MistRenderComponent?.IsInMistRepeller(site) ?? false;
        }

        /// <summary>
        /// A site inside a mist repeller counts as out of the mist even if the mist component
        /// reports it as covered; with no mist component the result is false.
        /// </summary>
        public bool IsInMist(GeoSite site)
        {
            if (IsSiteInMistRepeller(site))
            {
                return false;
            }

            return _level.MistRenderComponent?.IsInMist(site) ?? false;
        }

        /// <summary>
        /// The base registration runs first, then the actor goes into one list chosen by its type,
        /// checked as vehicle, then site, then scanner; an actor of none of these types is only
        /// known to the base map.
        /// </summary>
        public override void RegisterActor(ActorComponent actor)
        {
            base.RegisterActor(actor);


            if (actor is GeoVehicle geoVehicle)
            {
                ((ICollection<GeoVehicle>)Vehicles).Add(geoVehicle);
                return;
            }

            // The site is added to AllSites before RegisterSite raises SiteAdded, so SiteAdded
            // listeners already find it there.
            if (actor is GeoSite geoSite)
            {
                ((ICollection<GeoSite>)AllSites).Add(geoSite);
                RegisterSite(geoSite);
                return;
            }

            if (actor is GeoScanner scanner)
            {
                ((ICollection<GeoScanner>)Scanners).Add(scanner);
            }
        }

        public override void UnregisterActor(ActorComponent actor)
        {
            base.UnregisterActor(actor);

            if (actor is GeoVehicle geoVehicle)
            {
                ((ICollection<GeoVehicle>)Vehicles).Remove(geoVehicle);
                return;
            }

            if (actor is GeoSite geoSite)
            {
                // UnregisterSite runs while the site is still in AllSites, so SiteRemoved
                // listeners still find it there.
                UnregisterSite(geoSite);
                ((ICollection<GeoSite>)AllSites).Remove(geoSite);
                return;
            }

            if (actor is GeoScanner scanner)
            {
                ((ICollection<GeoScanner>)Scanners).Remove(scanner);
            }
        }

        /// <summary>
        /// Subscribes to all ten site events and files the site by its current IsActiveSite; it
        /// expects each site only once, since a second call would subscribe the handlers again and
        /// add the site twice.
        /// </summary>
        private void RegisterSite(GeoSite site)
        {
            site.OwnerChanged += OnSiteOwnerChanged;
            site.TypeChanged += OnSiteTypeChanged;
            site.InspectedChanged += OnInspectedChanged;
            site.StateChanged += OnSiteStateChanged;
            site.VisibleChanged += OnSiteVisibleChanged;
            site.SiteMissionStarted += OnSiteMissionStarted;
            site.SiteVisited += OnSiteVisited;
            site.SiteMissionEnded += OnSiteMissionEnded;
            site.AddonsChanged += OnAddonsChanged;
            site.ProductionChanged += OnSiteProductionChanged;
            if (!site.IsActiveSite)
                ((ICollection<GeoSite>)InactiveSites).Add(site);
            else
            {
                ((ICollection<GeoSite>)ActiveSites).Add(site);
                ((ICollection<GeoSite>)SitesByType[site.Type]).Add(site);
            }
            SiteAdded?.Invoke(site);
        }

        /// <summary>
        /// Unsubscribes the same ten handlers and removes the site from whichever list its
        /// IsActiveSite selects at the time of removal.
        /// </summary>
        private void UnregisterSite(GeoSite site)
        {
            site.OwnerChanged -= OnSiteOwnerChanged;
            site.TypeChanged -= OnSiteTypeChanged;
            site.InspectedChanged -= OnInspectedChanged;
            site.VisibleChanged -= OnSiteVisibleChanged;
            site.AddonsChanged -= OnAddonsChanged;
            site.StateChanged -= OnSiteStateChanged;
            site.SiteVisited -= OnSiteVisited;
            site.SiteMissionStarted -= OnSiteMissionStarted;
            site.SiteMissionEnded -= OnSiteMissionEnded;
            site.ProductionChanged -= OnSiteProductionChanged;
            if (!site.IsActiveSite)
                ((ICollection<GeoSite>)InactiveSites).Remove(site);
            else
            {
                ((ICollection<GeoSite>)ActiveSites).Remove(site);
                ((ICollection<GeoSite>)SitesByType[site.Type]).Remove(site);
            }
            SiteRemoved?.Invoke(site);
        }

        private void OnSiteProductionChanged(GeoSite site, ResourcePack value)
        {
            SiteProductionChanged?.Invoke(site, value);
        }

        /// <summary>
        /// Only a move across the inactive-faction boundary changes the lists. Going to an inactive
        /// owner files the site as inactive and drops it from the type index, and coming from an
        /// inactive owner does the reverse. A change between two active owners leaves the lists as
        /// they are but still raises the event.
        /// </summary>
        private void OnSiteOwnerChanged(GeoSite site, GeoFaction prevOwner, GeoFaction owner)
        {
            // An unchanged owner returns early, so SiteOwnerChanged never fires for a no-op
            // change.
            if (prevOwner == owner)
                return;
            if (owner.IsInactiveFaction)
            {
                ((ICollection<GeoSite>)InactiveSites).Add(site);
                ((ICollection<GeoSite>)ActiveSites).Remove(site);
                ((ICollection<GeoSite>)SitesByType[site.Type]).Remove(site);
            }
            else if (prevOwner.IsInactiveFaction)
            {
                ((ICollection<GeoSite>)ActiveSites).Add(site);
                ((ICollection<GeoSite>)InactiveSites).Remove(site);
                ((ICollection<GeoSite>)SitesByType[site.Type]).Add(site);
            }
            SiteOwnerChanged?.Invoke(site, prevOwner, owner);
        }

        /// <summary>
        /// Moves the site from its previous type bucket to the new one; no map-level event is
        /// raised for a type change.
        /// </summary>
        private void OnSiteTypeChanged(GeoSite site, GeoSiteType prevType, GeoSiteType type)
        {
            ((ICollection<GeoSite>)SitesByType[prevType]).Remove(site);
            ((ICollection<GeoSite>)SitesByType[type]).Add(site);
        }

        private void OnInspectedChanged(GeoSite inspectedSite, GeoFaction faction)
        {
            SiteInspectedChanged?.Invoke(inspectedSite, faction);
        }

        private void OnSiteVisibleChanged(GeoSite site, GeoFaction faction)
        {
            SiteVisibilityChanged?.Invoke(site, faction);
        }

        /// <summary>
        /// After raising SiteFirstTimeVisited, the visit is also reported to the Amplitude web
        /// client with the site type name and owner name. This happens only when that client is
        /// enabled and the visiting faction is the viewer faction.
        /// </summary>
        private void OnSiteVisited(GeoSite site, GeoFaction faction)
        {
            SiteFirstTimeVisited?.Invoke(site, faction);

            AmplitudeWebClient client = AmplitudeWebClient.Instance;

            if (client.Enabled && faction == _level.ViewerFaction)
            {
                client.OnEnterSite(site.Type.ToString(), site.Owner.GetPPName());
            }
        }

        private void OnAddonsChanged(GeoSite siteChanged, GeoSiteAddonDef addon, bool isAdded)
        {
            SiteAddonsChanged?.Invoke(siteChanged, addon, isAdded);
        }

        private void OnSiteStateChanged(GeoSite site)
        {
            SiteStateChanged?.Invoke(site);
        }
    
        private void OnSiteMissionStarted(GeoSite site, GeoMission mission)
        {
            SiteMissionStarted?.Invoke(site, mission);
        }

        private void OnSiteMissionEnded(GeoSite site, GeoMission mission)
        {
            SiteMissionEnded?.Invoke(site, mission);
        }

        /// <summary>
        /// Any T assignable to GeoSite searches the Sites layer; everything else searches the
        /// Picking layer. Each hit collider maps to the nearest T on it or its parents, and
        /// colliders without one are dropped. An actor with several colliders in range can appear
        /// more than once.
        /// </summary>
        public static IEnumerable<T> GetGeoObjectsInSphere<T>(Vector3 globePos, float sphereRadius) where T : GeoActor
        {
            Collider[] hitColliders;

            if (typeof(GeoSite).IsAssignableFrom(typeof(T)))
            {
                hitColliders = Physics.OverlapSphere(globePos, sphereRadius, (int)UnityLayers.Sites);
            }
            else
            {
                hitColliders = Physics.OverlapSphere(globePos, sphereRadius, (int)UnityLayers.Picking);
            }

            return
                from c in hitColliders
                select c.gameObject.GetComponentInParent<T>() into p
                where p != null
                select p;
        }

        /// <summary>
        /// With activeOnly false, inactive sites are returned as well.
        /// </summary>
        public static IEnumerable<GeoSite> GetSitesInRange(Vector3 globePos, EarthUnits surfaceSearchRange, bool activeOnly = false)
        {
            return from s in GetActorsInRange<GeoSite>(globePos, surfaceSearchRange)
                   where !activeOnly || s.IsActiveSite
                   select s;
        }

        /// <summary>
        /// Searches within one earth unit of the position and keeps only sites whose GlobePosition
        /// equals pos exactly, returning the first match or null. Unlike the range queries,
        /// activeOnly defaults to true here.
        /// </summary>
        public static GeoSite GetSiteAtPosition(GlobePos pos, bool activeOnly = true)
        {
            return
                    (from site in GetActorsInRange<GeoSite>(pos.WorldPosition, EarthUnits.One)
                     where (!activeOnly || site.IsActiveSite) && site.GlobePosition == pos
                     select site).FirstOrDefault();
        }

        /// <summary>
        /// Converts a distance along the surface into the straight-line chord that the overlap
        /// sphere needs. A zero or negative range returns an empty sequence without touching
        /// physics.
        /// </summary>
        public static IEnumerable<TActor> GetActorsInRange<TActor>(Vector3 globePos, EarthUnits surfaceSearchRange) where TActor : GeoActor
        {
            if (surfaceSearchRange <= EarthUnits.Zero)
                return Enumerable.Empty<TActor>();
            // The surface range divided by 6371 is used as the central angle in radians, so a
            // range of 6371 gives an angle of 1.
            var angle = surfaceSearchRange.Value / 6371f;
            // Law of cosines for two radii R enclosing the angle: chord = sqrt(2R² − 2R²·cos θ).
            // For θ = π/3, cos θ = 0.5, so the chord equals GlobeRadius.
            var chordLength = Mathf.Sqrt(2 * GlobeUnits.GlobeRadius * GlobeUnits.GlobeRadius - 2 * GlobeUnits.GlobeRadius * GlobeUnits.GlobeRadius * Mathf.Cos(angle));

            return GetGeoObjectsInSphere<TActor>(globePos, chordLength);
        }

        /// <summary>
        /// excludeSelf drops the given site itself from the results.
        /// </summary>
        public static IEnumerable<GeoSite> GetSitesInRange(GeoSite site, EarthUnits surfaceSearchRange, bool activeOnly = false, bool excludeSelf = false)
        {
            return
                from s in GetSitesInRange(site.WorldPosition, surfaceSearchRange, activeOnly)
                where !excludeSelf || site != s
                select s;
        }

        /// <summary>
        /// returns sites in range based on center world position
        /// </summary>
        public static IEnumerable<GeoSite> GetSitesInRange(GeoActor actor, EarthUnits surfaceSearchRange,
                bool activeOnly = false, bool excludeCurrentSite = false)
        {
            // The given actor can only be excluded when it is itself a site, because the
            // comparison is by reference against sites.
            return
                 from s in GetSitesInRange(actor.WorldPosition, surfaceSearchRange, activeOnly)
                 where !excludeCurrentSite || actor != s
                 select s;
        }

        // Method return offset in hours of local time from center of the globe
        public static float TimeZoneOffsetHrs(Vector3 globePos)
        {

            // Projects the raw position onto the XZ plane and measures the signed angle from +Z,
            // turned into 0–360 and scaled to 24 hours. GlobeCenter is not subtracted. Example:
            // (1, y, 0) gives a signed angle of −90, which becomes 270 and then 18 hours.
            Vector2 posOnPlane = new Vector2(globePos.x, globePos.z);
            float angle = (Vector2.SignedAngle(Vector2.up, posOnPlane) + 360) % 360;
            return angle / 360 * 24;
        }

        /// <summary>
        /// Gives the great-circle distance: it takes the angle between the two directions from the
        /// globe center and multiplies it by GlobeRadius in globe units, then converts to earth
        /// units. Identical positions return zero directly, without taking Acos of a dot product
        /// that rounding can push just past 1.
        /// </summary>
        public static EarthUnits Distance(Vector3 globePos1, Vector3 globePos2)
        {
            if (globePos1 == globePos2)
                return new EarthUnits(0);

            var v1 = (globePos1 - GlobeUnits.GlobeCenter).normalized;
            var v2 = (globePos2 - GlobeUnits.GlobeCenter).normalized;
            var angleBetween = Mathf.Acos(Vector3.Dot(v1, v2));

            var unit = new GlobeUnits(angleBetween * GlobeUnits.GlobeRadius);
            return unit.ToEarth;
        }

        /// <summary>
        /// Sums the legs in list order, so A, B, C gives d(A,B) + d(B,C) rather than d(A,C). Zero
        /// or one actor gives zero.
        /// </summary>
        public static EarthUnits Distance(List<GeoActor> actors)
        {
            EarthUnits dist = EarthUnits.Zero;
            if (actors.Count <= 1)
            {
                return dist;
            }

            Vector3 start = actors[0].WorldPosition;
            for (int i = 1; i < actors.Count; ++i)
            {
                GeoActor curr = actors[i];
                dist += Distance(start, curr.WorldPosition);
                start = curr.WorldPosition;
            }
            return dist;
        }

        public static EarthUnits Distance(GeoActor actor, GeoActor other)
        {
            return Distance(actor.WorldPosition, other.WorldPosition);
        }
        

        /// <summary>
        /// Moves the point outward to twice its offset from the globe center, then casts back
        /// toward the center on the Picking layer. It returns the GeoActor on the hit or its
        /// parents, or null. Example: center at the origin and point (0,0,10) gives a start of
        /// (0,0,20) and a ray length of 20.
        /// </summary>
        public GeoActor PickObjectOnPosition(Vector3 globePos)
        {
            var globeCenter = _level.SceneReferences.Geoscape.position;
            globePos += globePos - globeCenter;
            RaycastHit hit;
            if (Physics.Raycast(new Ray(globePos, globeCenter - globePos), out hit, globePos.magnitude, (int)UnityLayers.Picking))
                return hit.transform.GetComponentInParent<GeoActor>();

            return null;
        }

        /// <summary>
        /// Returns the first match in the order RaycastAll gives its hits, which is not sorted by
        /// distance.
        /// </summary>
        public T PickObjectOnPosition<T>(Vector3 globePos, bool includeOnlyActiveObjects = false) where T : GeoActor
        {
            return this.PickObjectsOnPosition<T>(globePos, includeOnlyActiveObjects).FirstOrDefault();
        }

        /// <summary>
        /// A lazy iterator: the raycast runs only when the sequence is enumerated. It casts outward
        /// from the globe center through globePos for up to 10000 units and yields each hit's
        /// GeoActor that is a T. With includeOnlyActiveObjects, only enabled components are
        /// yielded, and one actor may be yielded for several hits.
        /// </summary>
        public IEnumerable<T> PickObjectsOnPosition<T>(Vector3 globePos, bool includeOnlyActiveObjects = false) where T : GeoActor
        {
            var globeCenter = _level.SceneReferences.Geoscape.position;
            var hits = Physics.RaycastAll(new Ray(globeCenter, globePos - globeCenter), 10000, (int)UnityLayers.Picking);
            foreach (var hit in hits)
            {
                if (hit.transform)
                {
                    var obj = hit.transform.GetComponentInParent<GeoActor>() as T;
                    if (obj == null)
                        continue;
                    if (includeOnlyActiveObjects)
                    {
                        if (obj.enabled)
                            yield return obj;
                    }
                    else
                        yield return obj;
                }
            }
        }

        public override void SetActorRootParent(ActorComponent actor)
        {
            // If the containers have not been looked up yet, they are loaded here before
            // parenting.
            if (SitesRoot == null)
                LoadSceneReferences();
            Transform rootParent;
            Type type = actor.GetType();
            // The match is on the exact runtime type, so a subclass of GeoVehicle or GeoSite goes
            // under OthersRoot.
            if (type == typeof(GeoVehicle))
                rootParent = VehiclesRoot;
            else if (type == typeof(GeoSite))
                rootParent = SitesRoot;
            else
                rootParent = OthersRoot;
            // Passing true keeps the actor's world position while it is reparented.
            actor.transform.SetParent(rootParent, true);
        }

        public int LevelListenerPriority => 0;

        /// <summary>
        /// Only two transitions matter: NotLoaded to Loading queues BeforePlaying on the level, and
        /// Loading to Loaded runs OnLevelLoaded.
        /// </summary>
        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
        {
            if (newState == Level.State.Loading && prevState == Level.State.NotLoaded)
            {
                level.WaitFor(BeforePlaying(), -1401);
            }
            else if (newState == Level.State.Loaded && prevState == Level.State.Loading)
            {
                this.OnLevelLoaded(level);
            }
        }

        /// <summary>
        /// Finishes in a single step once the container references are loaded.
        /// </summary>
        private IEnumerator<NextUpdate> BeforePlaying()
        {
            this.LoadSceneReferences();
            yield break;
        }

        private void LoadSceneReferences()
        {
            VehiclesRoot   = GeoSceneReferences.GetFromCurrentScene().VehiclesContainer;
            SitesRoot      = GeoSceneReferences.GetFromCurrentScene().SitesContainer;
            OthersRoot     = GeoSceneReferences.GetFromCurrentScene().OthersContainer;
        }

        private void OnLevelLoaded(Level level)
        {
            // The controller must be set first, because SetBounds uses its scene references and
            // later mist and picking calls read _level.
            _level = level.GetComponentInChildren<GeoLevelController>();
            SetBounds(GetObjectBounds(_level.SceneReferences.Geoscape.gameObject));
            LoadSceneReferences();
        }
    }
}
