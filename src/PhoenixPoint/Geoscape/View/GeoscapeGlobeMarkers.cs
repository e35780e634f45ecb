/*
 * Pools globe markers by type under a container transform. Initialize must run first: it stores
 * the container and fills the per-type cache from every GlobeMarker beneath it, inactive ones
 * included. AddMarker reuses the last pooled marker of a type by reparenting and activating it on
 * the actor, or instantiates the bound prefab when that pool is empty. RemoveMarker stops a
 * marker's timer, deactivates it and returns it to the container and pool. It also serves as the
 * callback for markers given an expiry time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Utils;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View
{
    public class GeoscapeGlobeMarkers : MonoBehaviour
    {
        [Serializable()]
        public struct GeoscapeMarkerPrefabBind
        {
            public GlobeMarkerType Type;
            public GameObject Prefab;
        }

        public List<GeoscapeMarkerPrefabBind> Binds;

        private Dictionary<GlobeMarkerType, List<GlobeMarker>> _markersCache = new Dictionary<GlobeMarkerType, List<GlobeMarker>>();

        private Transform _markersContainer;

        public GameObject GetMarkerPrefab(GlobeMarkerType type)
        {
           // Returns null for a type with no bind; only the first bind for a type counts.
           return Binds.Where(m => m.Type == type).Select(b => b.Prefab).FirstOrDefault();
        }

        public void Initialize(Transform markersContainer)
        {
            _markersContainer = markersContainer;
            ReadMarkersCache();
        }

        private void ReadMarkersCache()
        {
            _markersCache.Clear();
            foreach (GlobeMarker marker in _markersContainer.GetComponentsInChildren<GlobeMarker>(true))
            {
                List<GlobeMarker> markers = null;
                if(_markersCache.TryGetValue(marker.Type, out markers) == false)
                {
                    markers = new List<GlobeMarker>();
                    _markersCache.Add(marker.Type, markers);
                }
                markers.Add(marker);
            }
        }

        public GlobeMarker AddMarker(GeoActor actor, GlobeMarkerType type, float expirintgTime = 0)
        {
            GlobeMarker globeMarker = null;
            List<GlobeMarker> markers;
            if(_markersCache.TryGetValue(type, out markers) == false)
            {
                markers = new List<GlobeMarker>();
                _markersCache.Add(type, markers);
            }
            if (markers.Count == 0)
            {
                // New markers get a GlobeMarker component added at runtime and are parented
                // straight to the actor.
                globeMarker = UnityEngine.Object.Instantiate(GetMarkerPrefab(type), actor.transform).AddComponent<GlobeMarker>();
                globeMarker.Type = type;
            }
            else
            {
                globeMarker = markers.Last();
                markers.Remove(globeMarker);
                // With worldPositionStays false the pooled local position is kept, and the world
                // rotation is then matched to the actor.
                globeMarker.transform.SetParent(actor.transform, false);
                globeMarker.transform.rotation = actor.transform.rotation;
                globeMarker.gameObject.SetActive(true);
            }
            if(expirintgTime > 0)
            {
                // Zero or a negative time means the marker stays until it is removed explicitly.
                globeMarker.StartExpiringTimer(expirintgTime, RemoveMarker);
            }
            return globeMarker;
        }

        public GlobeMarker GetMarkerFromActor(GeoActor actor, GlobeMarkerType type)
        {
            return actor.transform.GetComponentsInChildren<GlobeMarker>().FirstOrDefault(m => m.Type == type);
        }

        public void RemoveMarker(GlobeMarker marker)
        {
            // The indexer throws KeyNotFoundException for a type never cached. AddMarker creates
            // the entry, so every marker it returns has one.
            List<GlobeMarker> cache = _markersCache[marker.Type];
            marker.StopExpiringTimer();
            marker.gameObject.SetActive(false);
            marker.transform.SetParent(_markersContainer, false);
            cache.Add(marker);
        }

        public void RemoveMarker(GeoActor actor, GlobeMarkerType type)
        {
            foreach (GlobeMarker globeMarker in actor.transform.GetComponentsInChildren<GlobeMarker>())
            {
                if (globeMarker.Type == type)
                {
                    RemoveMarker(globeMarker);
                }
            }
        }
    }
}
