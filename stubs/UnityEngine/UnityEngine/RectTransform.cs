// Stand-in of the Unity engine's RectTransform: the Transform of a UI element, a rectangle placed by anchors in its
// parent's rectangle. The rectangle, anchored position and offsets are computed for real from the anchors, pivot
// and size; a parent that is not a RectTransform counts as an empty rectangle at its origin.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);

        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);

        private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        private Vector2 _sizeDelta = new Vector2(100f, 100f);

        private Rect ParentRect => parent is RectTransform parentRect ? parentRect.rect : Rect.zero;

        // The point, in the parent's space, from which the anchored position is measured.
        private Vector2 AnchorReference
        {
            get
            {
                Rect parentRect = ParentRect;
                return parentRect.min + Vector2.Scale(_anchorMin + Vector2.Scale(_anchorMax - _anchorMin, _pivot), parentRect.size);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(_anchorMax - _anchorMin, ParentRect.size) + _sizeDelta;
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set
            {
                Vector2 position = AnchorReference + value;
                localPosition = new Vector3(position.x, position.y, localPosition.z);
            }
        }

        public Vector2 sizeDelta
        {
            get => _sizeDelta;
            set => _sizeDelta = value;
        }

        // Changing the anchors or the pivot keeps the anchored position, so the rectangle moves with them.
        public Vector2 anchorMin
        {
            get => _anchorMin;
            set
            {
                Vector2 kept = anchoredPosition;
                _anchorMin = value;
                anchoredPosition = kept;
            }
        }

        public Vector2 anchorMax
        {
            get => _anchorMax;
            set
            {
                Vector2 kept = anchoredPosition;
                _anchorMax = value;
                anchoredPosition = kept;
            }
        }

        public Vector2 pivot
        {
            get => _pivot;
            set
            {
                Vector2 kept = anchoredPosition;
                _pivot = value;
                anchoredPosition = kept;
            }
        }

        // The lower left corner relative to the lower left anchor.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                _sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - _pivot);
            }
        }

        // The upper right corner relative to the upper right anchor.
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                _sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, _pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 delta = _sizeDelta;
            delta[i] = size - ParentRect.size[i] * (_anchorMax[i] - _anchorMin[i]);
            _sizeDelta = delta;
        }

        // Bottom left, top left, top right, bottom right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        // The rectangle is computed whenever it is read, so there is nothing to update.
        public void ForceUpdateRectTransforms()
        {
        }
    }
}
