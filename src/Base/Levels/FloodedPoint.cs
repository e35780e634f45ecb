/*
 * A world point paired with a float distance to the start.
 */
namespace Base.Levels
{
    public struct FloodedPoint
    {
        public UnityEngine.Vector3 Point;
        public float DistanceToStart;
    }
}
