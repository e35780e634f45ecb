/*
 * Each frame, moves this object's RectTransform to the world position of TransformToTrack. When
 * scroller bounds are respected and the tracked element leaves the VerticalScrollRectScroller
 * viewport, the object is hidden by scaling it to zero. Its saved scale is restored when the
 * element comes back.
 */
using UnityEngine;

namespace PhoenixPoint.Common.View.ViewControllers
{
    public class ObjectPosSyncher : MonoBehaviour
    {
        [HideInInspector]
        public RectTransform TransformToTrack;
        [HideInInspector]
        public bool IgnoreRectScrollerBounds = true;
        public VerticalScrollRectScroller VerticalScrollRectScroller;
        /// <summary>
        /// The scale is saved at the moment of hiding; _visibleLastFrame makes the save happen once
        /// per hide, so zero is never stored as the original.
        /// </summary>
        private Vector3 _originalScale = Vector3.zero;
        private bool _visibleLastFrame = true;
        public void Update()
        {
            if (TransformToTrack == null)
            {
                return;
            }
            bool isBottomOutside, isTopOutside;
            // With IgnoreRectScrollerBounds true, the scroller is never queried because of
            // short-circuiting, so VerticalScrollRectScroller may be left unassigned.
            if (!IgnoreRectScrollerBounds && !VerticalScrollRectScroller.IsElementInsideViewport(TransformToTrack, out isBottomOutside, out isTopOutside))
            {
                if (_visibleLastFrame)
                {
                    _originalScale = transform.localScale;
                    transform.localScale = Vector3.zero;
                    _visibleLastFrame = false;
                }
            }
            else
            {
                if (!_visibleLastFrame)
                {
                    // Restoring happens on the first visible frame only, and the position is then
                    // synced that same frame.
                    transform.localScale = _originalScale;
                    _visibleLastFrame = true;
                }
                (gameObject.transform as RectTransform).position = TransformToTrack.position;
            }
        }
    }
}
