/*
 * Manages ground marker visuals, grouped by GroundMarkerGroup. Each marker gets a visual object of
 * its type's prefab, dequeued from a per-type pool when one is available or instantiated under a
 * "/GroundMarkers" root. Clearing a group puts its visuals back in their pools, and LateUpdate
 * deactivates every pooled object each frame. Awake requires as many prefab binds as there are
 * non-None types. IsEnabled sets the visibility of existing markers and of those added later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Utils;
using Base.Utils.Maths;
using UnityEngine;

namespace PhoenixPoint.Tactical.View
{
    [DisallowMultipleComponent]
    public class TacticalGroundMarkers : MonoBehaviour
    {
        private Transform MarkersRoot
        {
            get
            {
                // The root is found or created on first access and cached until Cleanup.
                return _markersRoot ?? (_markersRoot = UnityUtil.FindOrCreate("/GroundMarkers", true).transform);
            }
        }

        public Transform SpecialMarkersRoot
        {
            get
            {
                return _specialMarkersRoot ?? (_specialMarkersRoot = UnityUtil.FindOrCreate("/SpecialMarkers", true).transform);
            }
        }

        public bool IsEnabled { get; private set; } = true;

        public void SetEnabled(bool isEnabled)
        {
            // IsEnabled is stored so that markers added later start with the same visibility.
            IsEnabled = isEnabled;
            foreach (KeyValuePair<GroundMarkerGroup, IList<GroundMarker>> groupEntry in _groupMarkers)
            {
                foreach (GroundMarker groundMarker in groupEntry.Value)
                {
                    groundMarker.SetVisualObjectActive(IsEnabled);
                }
            }
        }

        public void ClearGroundMarkers()
        {
            foreach (KeyValuePair<GroundMarkerGroup, IList<GroundMarker>> groupEntry in _groupMarkers)
            {
                // The Tutorial group is skipped here and is cleared only when named explicitly.
                if (groupEntry.Key != GroundMarkerGroup.Tutorial)
                {
                    ClearGroundMarkers(groupEntry.Key);
                }
            }
        }

        public void ClearGroundMarkers(GroundMarkerGroup group)
        {
            IList<GroundMarker> markers = _groupMarkers[group];
            foreach (GroundMarker groundMarker in markers)
            {
                // Pooled visuals are not deactivated here; LateUpdate does that at the end of the
                // frame.
                _markersPools[groundMarker.Type].Enqueue(groundMarker.VisualObject);
                groundMarker.SetVisualObject(null);
            }

            // The list is cleared only after the loop, because changing it while enumerating would
            // throw.
            markers.Clear();
        }

        private void LateUpdate()
        {
            // A visual taken back out of its pool within the same frame has left the queue, so it
            // is not deactivated here.
            foreach (KeyValuePair<GroundMarkerType, Queue<GameObject>> poolEntry in _markersPools)
            {
                foreach (GameObject pooledObject in poolEntry.Value)
                {
                    pooledObject.SetActive(false);
                }
            }
        }

        public void UpdateGroundMarkersVisibility(GroundMarkerGroup group, float heightThreshold)
        {
            foreach (GroundMarker groundMarker in _groupMarkers[group])
            {
                // A marker shows only when its start height is at or below the threshold, within a
                // 0.01 tolerance.
                groundMarker.SetVisualObjectActive(groundMarker.StartPos.y.LesserThanOrEqualTo(heightThreshold, 0.01f));
            }
        }

        public void SetGroundMarkers(GroundMarkerGroup group, GroundMarker marker)
        {
            // Clearing first makes the group hold only the new marker.
            ClearGroundMarkers(group);
            AddGroundMarker(group, marker, false);
        }

        public void SetGroundMarkers(GroundMarkerGroup group, IEnumerable<GroundMarker> markers)
        {
            ClearGroundMarkers(group);
            AddGroundMarkers(group, markers);
        }

        public void AddGroundMarkers(GroundMarkerGroup group, IEnumerable<GroundMarker> markers)
        {
            foreach (GroundMarker marker in markers)
            {
                AddGroundMarker(group, marker, false);
            }
        }

        public void AddGroundMarker(GroundMarkerGroup group, GroundMarker marker, bool setPosition = false)
        {
            GameObject prefab;
            Queue<GameObject> pool = _markersPools[marker.Type];
            if (pool.Count > 0)
            {
                prefab = pool.Dequeue();
                // A pooled object may have been deactivated by LateUpdate, so it is reactivated.
                prefab.SetActive(true);
            }
            else
            {
                prefab = Instantiate(_markerPrefabs[marker.Type], MarkersRoot);
            }

            Transform markerTransform = prefab.transform;
            markerTransform.position = marker.StartPos;
            markerTransform.rotation = marker.StartRot;
            // A NaN scale means the prefab's own scale is kept.
            if (!marker.StartScale.IsNaN())
            {
                markerTransform.localScale = marker.StartScale;
            }

            _groupMarkers[group].Add(marker);
            marker.SetTacticalGroundMarkers(this);
            marker.SetVisualObject(prefab);
            marker.SetVisualObjectActive(IsEnabled);
            if (setPosition)
            {
                marker.VisualObject.transform.position = marker.StartPos;
            }
        }

        private void Awake()
        {
            foreach (TacticalMarkerPrefabBind tacticalMarkerPrefabBind in _binds)
            {
                // Dictionary.Add throws if two binds name the same type.
                _markerPrefabs.Add(tacticalMarkerPrefabBind.Type, tacticalMarkerPrefabBind.Prefab);
            }

            // Only the counts are compared; for example, five non-None types require exactly five
            // binds.
            if ((from a in Enum.GetValues(typeof(GroundMarkerType)).Cast<GroundMarkerType>().ToList<GroundMarkerType>()
                    where a != GroundMarkerType.None
                    select a).ToList<GroundMarkerType>().Count != _markerPrefabs.Count)
            {
                throw new Exception("Not all ground marker prefabs defined!");
            }
        }

        public void Cleanup()
        {
            // Dropping the cached roots makes the next access find or create them again.
            _markersRoot = null;
            _specialMarkersRoot = null;
        }

        public TacticalGroundMarkers()
        {
        }

        [SerializeField] private List<TacticalMarkerPrefabBind> _binds = new List<TacticalMarkerPrefabBind>();

        private EnumLists<GroundMarkerGroup, GroundMarker> _groupMarkers = new EnumLists<GroundMarkerGroup, GroundMarker>();
        private Transform _markersRoot;

        private EnumQueues<GroundMarkerType, GameObject> _markersPools = new EnumQueues<GroundMarkerType, GameObject>();
        private readonly Dictionary<GroundMarkerType, GameObject> _markerPrefabs = new Dictionary<GroundMarkerType, GameObject>();
        private Transform _specialMarkersRoot;

        [Serializable]
        public struct TacticalMarkerPrefabBind
        {
            public GroundMarkerType Type;

            public GameObject Prefab;
        }
    }
}
