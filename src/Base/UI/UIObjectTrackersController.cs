/*
 * Updates every registered UIObjectTracker once per frame, using the main camera. Trackers outside
 * the camera's view cone are hidden. Trackers parented under the trackers module root get extra
 * steps: visible ones are sorted by SortPriority then distance, and their sibling order is
 * rewritten to set which draws on top. Their holders are then pushed upward until neighbouring
 * rectangles stop overlapping. Trackers outside the root are only culled and positioned. A tracker
 * is updated only after AddTracker, and DestroyTracker or Cleanup removes it from every list
 * before destroying its GameObject.
 */
using System.Collections.Generic;
using System.Linq;
using Base.View;
using Unity.Collections;
using UnityEngine;

namespace Base.UI
{ 
    /// <summary>
    /// A very high execution order runs this LateUpdate after other scripts' LateUpdate, so
    /// trackers read positions already moved this frame.
    /// </summary>
    [DefaultExecutionOrder(100000)]
    public class UIObjectTrackersController : MonoBehaviour
    {
        /// <summary>
        /// Passed to UnityUtil.GetGuiScreenBounds whenever holder rectangles are measured.
        /// </summary>
        public Vector2 CanvasReferenceResolution = new Vector2(3840, 2160);
        public UIModuleDef ObjectTrackersModuleDef;
        Transform _objectTrackersRoot;
        /// <summary>
        /// The root is looked up only once, on the first AddTracker. If the module is missing at
        /// that moment, all later trackers go to the outside list even if the module appears
        /// afterwards.
        /// </summary>
        bool _rootSet;
        private readonly List<UIObjectTracker> _objectTrackers = new List<UIObjectTracker>();
        /// <summary>
        /// Trackers in this list are culled and positioned but never depth-sorted.
        /// </summary>
        private readonly List<UIObjectTracker> _objectTrackersOutsideTheRootModule = new List<UIObjectTracker>();
        private readonly List<UIObjectTrackerHolder> _trackerHolders = new List<UIObjectTrackerHolder>();
        private static readonly DistComparer _distComparer = new DistComparer();

        public void AddTracker(UIObjectTracker tracker)
        {
            if (!_rootSet)
            {
                if (ObjectTrackersModuleDef != null)
                {
                    // Requires a GameView on this GameObject. The root becomes null when GetModule
                    // returns null.
                    var module = GetComponent<GameView>().GetModule(ObjectTrackersModuleDef);
                    _objectTrackersRoot = module?.Behavior.transform;
                }

                _rootSet = true;
            }
            
            if(tracker.MoveGOToTrackersModule && _objectTrackersRoot != null)
            {
                // Passing false keeps the tracker's local layout values rather than preserving its
                // world placement.
                tracker.gameObject.transform.SetParent(_objectTrackersRoot, false);
                _objectTrackers.Add(tracker);
            }
            else
            {
                _objectTrackersOutsideTheRootModule.Add(tracker);
            }

            // Inactive children are included, so holders are known before they are first shown.
            _trackerHolders.AddRange(tracker.GetComponentsInChildren<UIObjectTrackerHolder>(true));
        }

        /// <summary>
        /// The tracker's holders and list entries are removed before its GameObject is destroyed,
        /// so later frames no longer iterate over it.
        /// </summary>
        public void DestroyTracker(UIObjectTracker obj)
        {
            Global.RemoveRange(_trackerHolders, obj.GetComponentsInChildren<UIObjectTrackerHolder>(includeInactive:true));
            _objectTrackers.Remove(obj);
            _objectTrackersOutsideTheRootModule.Remove(obj);
            Object.Destroy(obj.gameObject);
        }

        public void Cleanup()
        {
            // Each DestroyTracker call removes the last element, which shrinks the list and ends
            // the loop.
            while (_objectTrackers.Count > 0)
            {
                DestroyTracker(_objectTrackers.Last());
            }
            
            while (_objectTrackersOutsideTheRootModule.Count > 0)
            {
                DestroyTracker(_objectTrackersOutsideTheRootModule.Last());
            }
        }

        public struct UIObjectTrackerSortElement
        {
            public int TrackerIndex;
            public int SortPriority;
            public float CameraDist;

            public UIObjectTrackerSortElement(int t, float dist, int sortPriority)
            {
                TrackerIndex = t;
                CameraDist = dist;
                SortPriority = sortPriority;
            }
        }
        
        /// <summary>
        /// Orders by SortPriority ascending, then by squared camera distance ascending. The
        /// distance difference is multiplied by 1000 and truncated to int. For example, 4.0 against
        /// 4.0005 gives (int)(-0.5) = 0, which compares as equal.
        /// </summary>
        private class DistComparer : IComparer<UIObjectTrackerSortElement>
        {
            public int Compare(UIObjectTrackerSortElement x, UIObjectTrackerSortElement y)
            {
                if (x.SortPriority == y.SortPriority)
                {
                    return (int) ((x.CameraDist - y.CameraDist) * 1000.0f);
                }

                return (x.SortPriority - y.SortPriority);
            }
        }

        private void LateUpdate()
        {
            var cam = Camera.main;
            if (!cam)
            {
                return;
            }

            var cameraTx = cam.transform;
            // The cosine of the field-of-view angle, squared so it can be compared with squared
            // lengths below without taking square roots.
            var cosFovSquared = Mathf.Cos(Mathf.Deg2Rad * cam.fieldOfView);
            cosFovSquared *= cosFovSquared;

            bool ShouldTrackerBeVisible(UIObjectTracker tracker)
            {
                if (tracker.ShouldAlwaysUpdateScreenPosition)
                {
                    return true;
                }
                
                var vectToTracker = tracker.WorldPosition - cameraTx.position;
                var sqDistance = vectToTracker.sqrMagnitude;

                // Because forward is a unit vector, this dot product is the length of the tracker
                // vector along the view direction.
                float normalizedDotProduct = Vector3.Dot(vectToTracker, cameraTx.forward);
                float sqDotProduct = normalizedDotProduct * normalizedDotProduct;

                // For points in front (dot > 0), this tests dot²/|v|² > cos²(fov), that is, the
                // angle off the view axis is smaller than fieldOfView. Example: with fieldOfView
                // 60, cos² is 0.25. A point 45 degrees off axis gives 0.5, which is greater, so it
                // counts as visible.
                var isVisible = normalizedDotProduct > 0f && sqDotProduct > sqDistance * cosFovSquared;
                return isVisible;
            }

            // Orders holders by the bottom edge of their screen rectangle, lowest first.
            int SortHolders(UIObjectTrackerHolder lhs, UIObjectTrackerHolder rhs)
            {
                var leftHolder = lhs;
                var rightHolder = rhs;

                var l = UnityUtil.GetGuiScreenBounds(leftHolder, CanvasReferenceResolution);
                var r = UnityUtil.GetGuiScreenBounds(rightHolder, CanvasReferenceResolution);

                var leftMin = l.min;
                var rightMin = r.min;
                return leftMin.y.CompareTo(rightMin.y);
            }

            if (_objectTrackersRoot != null) //root is set so ordering on this level is allowed
            {
                // A TempJob allocation, disposed at the end of this branch. Only the first
                // numVisibleTrackers entries are filled.
                var sortBuffer = new NativeArray<UIObjectTrackerSortElement>(_objectTrackers.Count, Allocator.TempJob);
                
                int numVisibleTrackers = 0;
                for (int i = 0; i < _objectTrackers.Count; ++i)
                {

                    var tracker = _objectTrackers[i];

                    bool isVisible = ShouldTrackerBeVisible(tracker);

                    if (isVisible)
                    {
                        var vectToTracker = tracker.WorldPosition - cameraTx.position;
                        // TrackerIndex points back into _objectTrackers, so the list must not
                        // change between here and the loops below.
                        sortBuffer[numVisibleTrackers++] = new UIObjectTrackerSortElement(i, vectToTracker.sqrMagnitude, tracker.SortPriority);
                    }
                    else
                    {
                        tracker.EnableVisuals(false);
                    }
                }

                var sortInterval = new NativeSlice<UIObjectTrackerSortElement>(sortBuffer, 0, numVisibleTrackers);
                sortInterval.Sort(_distComparer);

                for (int rank = 0, numTrackers = sortInterval.Length; rank < numTrackers; ++rank)
                {
                    var e = sortInterval[rank];
                    var currentTransform = _objectTrackers[e.TrackerIndex].transform;
                    // Rank 0 (lowest priority value, then nearest) gets the highest sibling index,
                    // so it is drawn last and appears on top. Example with three visible trackers:
                    // ranks 0, 1, 2 map to indices 2, 1, 0.
                    var desiredIndex = numTrackers - rank - 1;
                    var currentIndex = currentTransform.GetSiblingIndex();
                    if (desiredIndex != currentIndex && desiredIndex < currentTransform.parent.childCount)
                    {
                        currentTransform.SetSiblingIndex(desiredIndex);
                    }
                }
                
                // First every holder's offset is reset to its initial value and repositioned. Then
                // holders are sorted by bottom edge, and each one that overlaps its predecessor is
                // pushed up by the overlap. Example: holder0's top at y=120 and holder1's bottom
                // at y=100 add +20 to holder1's offset. Holders are processed whether or not their
                // tracker is visible.
                if (_trackerHolders.Count > 1)
                {
                    foreach (var holder in _trackerHolders)
                    {
                        holder.UIObjectTracker.ScreenOffset = holder.UIObjectTracker.InitialScreenOffset;
                        holder.UIObjectTracker.UpdateScreenPosition(cam);
                    }

                    _trackerHolders.Sort(SortHolders);

                    // O(n*log(n)) + O(n)-ish = O(n*log(n))
                    for (int i = 0, end = _trackerHolders.Count - 1; i < end; ++i)
                    {
                        // Only neighbours in bottom-edge order are compared, and the list is not
                        // re-sorted after a push.
                        var holder0 = _trackerHolders[i];
                        var holder1 = _trackerHolders[i + 1];

                        var bounds0 = UnityUtil.GetGuiScreenBounds(holder0.UIObjectTracker, CanvasReferenceResolution);
                        var bounds1 = UnityUtil.GetGuiScreenBounds(holder1.UIObjectTracker, CanvasReferenceResolution);

                        if (UnityUtil.Overlaps(bounds0, bounds1))
                        {
                            var dy = bounds0.max.y - bounds1.min.y;
                            var dir = new Vector3(0, dy, 0);
                            holder1.UIObjectTracker.ScreenOffset = holder1.UIObjectTracker.InitialScreenOffset + dir;
                            holder1.UIObjectTracker.UpdateScreenPosition(cam);
                        }
                    }
                }
                
                // Final positioning uses each tracker's current ScreenOffset, including any push
                // applied above, before the tracker is shown.
                foreach (var s in sortInterval)
                {
                    var tracker = _objectTrackers[s.TrackerIndex];
                    tracker.UpdateScreenPosition(cam);
                    tracker.EnableVisuals(true);
                }

                sortBuffer.Dispose();
            }
            else
            {
                // Without a root, trackers are culled and positioned in list order, with no
                // sibling reordering and no overlap resolution.
                foreach (var tracker in _objectTrackers)
                {
                    var isVisible = ShouldTrackerBeVisible(tracker);
                    if (isVisible)
                    {
                        tracker.UpdateScreenPosition(cam);
                        tracker.EnableVisuals(true);
                    }
                    else
                    {
                        tracker.EnableVisuals(false);
                    }
                }
            }

            foreach (var tracker in _objectTrackersOutsideTheRootModule)
            {
                var isVisible = ShouldTrackerBeVisible(tracker);
                if (isVisible)
                {
                    tracker.UpdateScreenPosition(cam);
                    tracker.EnableVisuals(true);
                }
                else
                {
                    tracker.EnableVisuals(false);
                }
            }
        }
    }
}
