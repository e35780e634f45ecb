using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Utils;
using Base.Utils.Maths;
using UnityEngine;

namespace PhoenixPoint.Tactical.View
{
    // Token: 0x02001239 RID: 4665
    [DisallowMultipleComponent]
    public class TacticalGroundMarkers : MonoBehaviour
    {
        // Token: 0x1700143F RID: 5183
        // (get) Token: 0x06008000 RID: 32768 RVA: 0x0048F854 File Offset: 0x0048DA54
        private Transform MarkersRoot
        {
            get
            {
                // Created lazily under a scene-root object; Cleanup drops the cached reference so
                // it is found or recreated next time.
                return _markersRoot ?? (_markersRoot = UnityUtil.FindOrCreate("/GroundMarkers", true).transform);
            }
        }

        // Token: 0x17001440 RID: 5184
        // (get) Token: 0x06008002 RID: 32770 RVA: 0x0048F893 File Offset: 0x0048DA93
        public Transform SpecialMarkersRoot
        {
            get
            {
                return _specialMarkersRoot ?? (_specialMarkersRoot = UnityUtil.FindOrCreate("/SpecialMarkers", true).transform);
            }
        }

        // Token: 0x17001441 RID: 5185
        // (get) Token: 0x06008004 RID: 32772 RVA: 0x0048F8D2 File Offset: 0x0048DAD2
        // (set) Token: 0x06008005 RID: 32773 RVA: 0x0048F8BB File Offset: 0x0048DABB
        public bool IsEnabled { get; private set; } = true;

        // Token: 0x06008006 RID: 32774 RVA: 0x00735C34 File Offset: 0x00733E34
        public void SetEnabled(bool isEnabled)
        {
            IsEnabled = isEnabled;
            foreach (KeyValuePair<GroundMarkerGroup, IList<GroundMarker>> groupEntry in _groupMarkers)
            {
                foreach (GroundMarker groundMarker in groupEntry.Value)
                {
                    // Only updates markers already placed; AddGroundMarker applies IsEnabled to
                    // new ones itself.
                    groundMarker.SetVisualObjectActive(IsEnabled);
                }
            }
        }

        // Token: 0x06008007 RID: 32775 RVA: 0x00735CB4 File Offset: 0x00733EB4
        public void ClearGroundMarkers()
        {
            foreach (KeyValuePair<GroundMarkerGroup, IList<GroundMarker>> groupEntry in _groupMarkers)
            {
                // Tutorial markers survive a general clear and need an explicit call for their
                // group.
                if (groupEntry.Key != GroundMarkerGroup.Tutorial)
                {
                    ClearGroundMarkers(groupEntry.Key);
                }
            }
        }

        // Token: 0x06008008 RID: 32776 RVA: 0x00735D14 File Offset: 0x00733F14
        public void ClearGroundMarkers(GroundMarkerGroup group)
        {
            IList<GroundMarker> markers = _groupMarkers[group];
            foreach (GroundMarker groundMarker in markers)
            {
                // Returns the visual object to its type's pool and detaches it, so the marker
                // itself no longer owns a scene object.
                _markersPools[groundMarker.Type].Enqueue(groundMarker.VisualObject);
                groundMarker.SetVisualObject(null);
            }

            markers.Clear();
        }

        // Token: 0x06008009 RID: 32777 RVA: 0x00735DAC File Offset: 0x00733FAC
        private void LateUpdate()
        {
            // Pooled objects are hidden once per frame, after markers may have taken or returned
            // them during Update.
            foreach (KeyValuePair<GroundMarkerType, Queue<GameObject>> poolEntry in _markersPools)
            {
                foreach (GameObject pooledObject in poolEntry.Value)
                {
                    pooledObject.SetActive(false);
                }
            }
        }

        // Token: 0x0600800A RID: 32778 RVA: 0x00735E30 File Offset: 0x00734030
        public void UpdateGroundMarkersVisibility(GroundMarkerGroup group, float heightThreshold)
        {
            foreach (GroundMarker groundMarker in _groupMarkers[group])
            {
                // Markers up to 0.01 above the threshold still count as at or below it and stay
                // visible.
                groundMarker.SetVisualObjectActive(groundMarker.StartPos.y.LesserThanOrEqualTo(heightThreshold, 0.01f));
            }
        }

        // Token: 0x0600800B RID: 32779 RVA: 0x0048F8DA File Offset: 0x0048DADA
        public void SetGroundMarkers(GroundMarkerGroup group, GroundMarker marker)
        {
            // Replaces rather than adds: any markers already in the group go back to the pool
            // first.
            ClearGroundMarkers(group);
            AddGroundMarker(group, marker, false);
        }

        // Token: 0x0600800D RID: 32781 RVA: 0x0048F90D File Offset: 0x0048DB0D
        public void SetGroundMarkers(GroundMarkerGroup group, IEnumerable<GroundMarker> markers)
        {
            ClearGroundMarkers(group);
            AddGroundMarkers(group, markers);
        }

        // Token: 0x0600800F RID: 32783 RVA: 0x0048F92E File Offset: 0x0048DB2E
        public void AddGroundMarkers(GroundMarkerGroup group, IEnumerable<GroundMarker> markers)
        {
            foreach (GroundMarker marker in markers)
            {
                AddGroundMarker(group, marker, false);
            }
        }

        // Token: 0x06008010 RID: 32784 RVA: 0x00735E94 File Offset: 0x00734094
        public void AddGroundMarker(GroundMarkerGroup group, GroundMarker marker, bool setPosition = false)
        {
            GameObject prefab;
            Queue<GameObject> pool = _markersPools[marker.Type];
            // Reuses a pooled object of the same type before instantiating a new prefab copy.
            if (pool.Count > 0)
            {
                prefab = pool.Dequeue();
                prefab.SetActive(true);
            }
            else
            {
                prefab = Instantiate(_markerPrefabs[marker.Type], MarkersRoot);
            }

            Transform markerTransform = prefab.transform;
            markerTransform.position = marker.StartPos;
            markerTransform.rotation = marker.StartRot;
            // A NaN scale means leave the prefab's own scale in place.
            if (!marker.StartScale.IsNaN())
            {
                markerTransform.localScale = marker.StartScale;
            }

            _groupMarkers[group].Add(marker);
            marker.SetTacticalGroundMarkers(this);
            marker.SetVisualObject(prefab);
            // New markers follow the global toggle, so markers added while disabled stay hidden.
            marker.SetVisualObjectActive(IsEnabled);
            if (setPosition)
            {
                // Sets position again after the marker has taken its visual object, in case
                // attaching it moved the object.
                marker.VisualObject.transform.position = marker.StartPos;
            }
        }

        // Token: 0x06008011 RID: 32785 RVA: 0x00735F50 File Offset: 0x00734150
        private void Awake()
        {
            foreach (TacticalMarkerPrefabBind tacticalMarkerPrefabBind in _binds)
            {
                _markerPrefabs.Add(tacticalMarkerPrefabBind.Type, tacticalMarkerPrefabBind.Prefab);
            }

            // Requires one prefab per marker type except None; the count check does not detect a
            // type bound twice while another is missing, and a duplicate type already throws in
            // Add above.
            if ((from a in Enum.GetValues(typeof(GroundMarkerType)).Cast<GroundMarkerType>().ToList<GroundMarkerType>()
                    where a != GroundMarkerType.None
                    select a).ToList<GroundMarkerType>().Count != _markerPrefabs.Count)
            {
                throw new Exception("Not all ground marker prefabs defined!");
            }
        }

        // Token: 0x06008015 RID: 32789 RVA: 0x0048F9F1 File Offset: 0x0048DBF1
        public void Cleanup()
        {
            _markersRoot = null;
            _specialMarkersRoot = null;
        }

        // Token: 0x0600801B RID: 32795 RVA: 0x00002BEA File Offset: 0x00000DEA
        public TacticalGroundMarkers()
        {
        }

        // Token: 0x0400659C RID: 26012
        [SerializeField] private List<TacticalMarkerPrefabBind> _binds = new List<TacticalMarkerPrefabBind>();

        private EnumLists<GroundMarkerGroup, GroundMarker> _groupMarkers = new EnumLists<GroundMarkerGroup, GroundMarker>();
        private Transform _markersRoot;

        private EnumQueues<GroundMarkerType, GameObject> _markersPools = new EnumQueues<GroundMarkerType, GameObject>();
        private readonly Dictionary<GroundMarkerType, GameObject> _markerPrefabs = new Dictionary<GroundMarkerType, GameObject>();
        private Transform _specialMarkersRoot;

        // Token: 0x02001275 RID: 4725
        [Serializable]
        public struct TacticalMarkerPrefabBind
        {
            // Token: 0x0400665F RID: 26207
            public GroundMarkerType Type;

            // Token: 0x04006660 RID: 26208
            public GameObject Prefab;
        }
    }
}
