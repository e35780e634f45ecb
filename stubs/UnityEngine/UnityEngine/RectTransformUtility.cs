// Stand-in of the Unity engine's RectTransformUtility: maps screen points onto the plane of a UI rectangle. With no
// camera (an overlay canvas) screen points are world points.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out float distance))
            {
                return false;
            }
            worldPoint = ray.GetPoint(distance);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 worldPoint))
            {
                return false;
            }
            localPoint = rect.InverseTransformPoint(worldPoint);
            return true;
        }
    }
}
