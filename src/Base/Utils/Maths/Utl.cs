using System;
using UnityEngine;

namespace Base.Utils.Maths
{
    /// <summary>
    /// Float comparisons with a tolerance, and small vector, rounding and bounds helpers. The
    /// comparisons use Epsilon unless given another tolerance.
    /// </summary>
    public static class Utl
    {
        public const float Epsilon = 1e-5f;

        public static readonly Vector3 Vector3NaN = new Vector3(float.NaN, float.NaN, float.NaN);
        public static readonly Vector3 Vector3Epsilon = new Vector3(Epsilon, Epsilon, Epsilon);

        public static bool Equals(this float a, float b, float epsilon = Epsilon) => Mathf.Abs(a - b) <= epsilon;
        public static bool Equals(this Vector2 a, Vector2 b, float epsilon = Epsilon) => Equals(a.x, b.x, epsilon) && Equals(a.y, b.y, epsilon);
        public static bool Equals(this Vector3 a, Vector3 b, float epsilon = Epsilon) => Equals(a.x, b.x, epsilon) && Equals(a.y, b.y, epsilon) && Equals(a.z, b.z, epsilon);
        public static bool IsZero(this float a, float epsilon = Epsilon) => Equals(a, 0f, epsilon);
        public static bool IsZero(this Vector3 a, float epsilon = Epsilon) => Equals(a, Vector3.zero, epsilon);
        public static bool GreaterThan(this float a, float b, float epsilon = Epsilon) => a > b + epsilon;
        public static bool GreaterThanOrEqualTo(this float a, float b, float epsilon = Epsilon) => a >= b - epsilon;
        public static bool LesserThan(this float a, float b, float epsilon = Epsilon) => a < b - epsilon;
        public static bool LesserThanOrEqualTo(this float a, float b, float epsilon = Epsilon) => a <= b + epsilon;

        /// <summary>
        /// Every component of a is at most the same component of b.
        /// </summary>
        public static bool LessOrEqual(Vector3 a, Vector3 b) => a.x <= b.x && a.y <= b.y && a.z <= b.z;

        public static bool IsNaN(this float a) => float.IsNaN(a);
        public static bool IsNaN(this Vector2 a) => float.IsNaN(a.x) || float.IsNaN(a.y);
        public static bool IsNaN(this Vector3 a) => float.IsNaN(a.x) || float.IsNaN(a.y) || float.IsNaN(a.z);

        /// <summary>
        /// -1, 0 or 1; values within the tolerance of zero count as zero.
        /// </summary>
        public static float Sign(float a, float epsilon = Epsilon) => IsZero(a, epsilon) ? 0f : Mathf.Sign(a);

        /// <summary>
        /// "+" for a positive value, "-" for a negative one, nothing for zero.
        /// </summary>
        public static string SignString(float a, float epsilon = Epsilon) => IsZero(a, epsilon) ? "" : (a > 0f ? "+" : "-");

        public static Vector2 SetX(this Vector2 v, float x) => new Vector2(x, v.y);
        public static Vector3 SetX(this Vector3 v, float x) => new Vector3(x, v.y, v.z);
        public static Vector2Int SetX(this Vector2Int v, int x) => new Vector2Int(x, v.y);
        public static Vector3Int SetX(this Vector3Int v, int x) => new Vector3Int(x, v.y, v.z);
        public static Vector2 SetY(this Vector2 v, float y) => new Vector2(v.x, y);
        public static Vector3 SetY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);
        public static Vector2Int SetY(this Vector2Int v, int y) => new Vector2Int(v.x, y);
        public static Vector3Int SetY(this Vector3Int v, int y) => new Vector3Int(v.x, y, v.z);

        public static Vector3 SetZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);
        public static Vector3Int SetZ(this Vector3Int v, int z) => new Vector3Int(v.x, v.y, z);

        public static Vector3 ToVector3(this Vector3Int v) => new Vector3(v.x, v.y, v.z);
        public static Vector3Int FloorToInt(this Vector3 v) => new Vector3Int(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y), Mathf.FloorToInt(v.z));
        public static Vector3Int RoundToInt(this Vector3 v) => new Vector3Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));

        public static Vector2 Mul(this Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector3 Mul(this Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector2 Mul(this Vector2Int a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 Div(this Vector2 a, Vector2 b) => new Vector2(a.x / b.x, a.y / b.y);
        public static Vector3 Div(this Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static Vector3Int Div(this Vector3Int a, int b) => new Vector3Int(a.x / b, a.y / b, a.z / b);
        public static Vector2Int Div(this Vector2Int a, int b) => new Vector2Int(a.x / b, a.y / b);

        /// <summary>
        /// The smallest component.
        /// </summary>
        public static float Min(this Vector2 v) => Mathf.Min(v.x, v.y);
        public static float Min(this Vector3 v) => Mathf.Min(v.x, Mathf.Min(v.y, v.z));

        /// <summary>
        /// The largest component.
        /// </summary>
        public static int Max(this Vector3Int v) => Mathf.Max(v.x, Mathf.Max(v.y, v.z));
        public static float Max(this Vector3 v) => Mathf.Max(v.x, Mathf.Max(v.y, v.z));

        /// <summary>
        /// The mean of the points.
        /// </summary>
        public static Vector3 GetAverage(this Vector3[] points)
        {
            Vector3 sum = Vector3.zero;
            foreach (Vector3 point in points) {
                sum += point;
            }
            return sum / points.Length;
        }

        public static float FloorToMultiple(this float v, float multipleOf) => Mathf.Floor(v / multipleOf) * multipleOf;
        public static float CeilToMultiple(this float v, float multipleOf) => Mathf.Ceil(v / multipleOf) * multipleOf;
        public static float RoundToMultiple(this float v, float multipleOf) => Mathf.Round(v / multipleOf) * multipleOf;

        public static Vector3 RoundToMultiple(this Vector3 v, Vector3 multipleOf) =>
            new Vector3(RoundToMultiple(v.x, multipleOf.x), RoundToMultiple(v.y, multipleOf.y), RoundToMultiple(v.z, multipleOf.z));

        public static float Sqr(this float v) => v * v;

        public static Vector3 FloorToMultiple(this Vector3 v, Vector3 multipleOf) =>
            new Vector3(FloorToMultiple(v.x, multipleOf.x), FloorToMultiple(v.y, multipleOf.y), FloorToMultiple(v.z, multipleOf.z));

        public static Vector3 CeilToMultiple(this Vector3 v, Vector3 multipleOf) =>
            new Vector3(CeilToMultiple(v.x, multipleOf.x), CeilToMultiple(v.y, multipleOf.y), CeilToMultiple(v.z, multipleOf.z));

        public static Rect MinMaxRect(Vector2 min, Vector2 max) => Rect.MinMaxRect(min.x, min.y, max.x, max.y);

        public static RectInt MinMaxRectInt(Vector2Int min, Vector2Int max) => new RectInt(min, max - min);

        public static Bounds MinMaxBounds(Vector3 min, Vector3 max)
        {
            var bounds = new Bounds();
            bounds.SetMinMax(min, max);
            return bounds;
        }

        public static BoundsInt MinMaxBounds(Vector3Int min, Vector3Int max) => new BoundsInt(min, max - min);

        /// <summary>
        /// Whether the index lies in the bounds, with max counted in.
        /// </summary>
        public static bool ContainsClosed(this BoundsInt bounds, Vector3Int ind) =>
            ind.x >= bounds.min.x && ind.x <= bounds.max.x && ind.y >= bounds.min.y && ind.y <= bounds.max.y && ind.z >= bounds.min.z && ind.z <= bounds.max.z;

        /// <summary>
        /// Numbers the indices of the bounds, max counted in, x first, then y, then z.
        /// </summary>
        /// <summary>
        /// Whether the index lies on an outer face of the bounds, max counted in.
        /// </summary>
        public static bool OnBorder(this BoundsInt bounds, Vector3Int ind) =>
            ind.x == bounds.min.x || ind.x == bounds.max.x || ind.y == bounds.min.y || ind.y == bounds.max.y || ind.z == bounds.min.z || ind.z == bounds.max.z;

        /// <summary>
        /// Whether the inner bounds lie wholly in the outer ones, max counted in.
        /// </summary>
        public static bool Contains(this BoundsInt outer, BoundsInt inner) => outer.ContainsClosed(inner.min) && outer.ContainsClosed(inner.max);

        public static int Vector2LinearIndex(this BoundsInt bounds, Vector3Int ind)
        {
            Vector3Int size = bounds.max - bounds.min + Vector3Int.one;
            Vector3Int local = ind - bounds.min;
            return local.x + size.x * (local.y + size.y * local.z);
        }

        public static Vector3Int Linear2VectorIndex(this BoundsInt bounds, int index)
        {
            Vector3Int size = bounds.max - bounds.min + Vector3Int.one;
            return bounds.min + new Vector3Int(index % size.x, index / size.x % size.y, index / (size.x * size.y));
        }

        public static Vector3 ClampToBounds(Vector3 v, Bounds bounds) => Vector3.Min(Vector3.Max(v, bounds.min), bounds.max);

        /// <summary>
        /// The collider's box in world space: its centre and scaled size, turned by its transform's rotation.
        /// </summary>
        public static Box BoxFromCollider(this BoxCollider collider)
        {
            Transform transform = collider.transform;
            Vector3 size = Vector3.Scale(collider.size, transform.lossyScale);
            size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
            return Box.FromCenterExtents(transform.TransformPoint(collider.center), size * 0.5f, transform.rotation);
        }

        /// <summary>
        /// The direction on the ground plane: y dropped and the rest normalized.
        /// </summary>
        public static Vector3 GetYFlatDirection(this Vector3 v) => new Vector3(v.x, 0f, v.z).normalized;

        /// <summary>
        /// The flat direction tilted to run along the surface with the given normal.
        /// </summary>
        public static Vector3 Get3dDirectionForSurface(this Vector3 flatDirection, Vector3 normal) => Vector3.ProjectOnPlane(flatDirection, normal).normalized;

        /// <summary>
        /// A vector at right angles to v on the ground plane, or to the side when v is vertical.
        /// </summary>
        public static Vector3 Perpendicular(Vector3 v)
        {
            Vector3 side = Vector3.Cross(v, Vector3.up);
            return side.sqrMagnitude > Epsilon * Epsilon ? side.normalized : Vector3.Cross(v, Vector3.forward).normalized;
        }

        public static Vector2 Perpendicular(Vector2 v) => new Vector2(-v.y, v.x);

        /// <summary>
        /// Linear fall-off: 1 at distance 0, 0 at the range and beyond.
        /// </summary>
        public static float AttenuationMultiplier(float distance, float maxRange) => maxRange <= 0f ? 0f : Mathf.Clamp01(1f - distance / maxRange);

        /// <summary>
        /// Solves a*x*x + b*x + c = 0 and gives the number of real roots (0, 1 or 2).
        /// </summary>
        public static int SolveQuadratic(float a, float b, float c, out float result1, out float result2)
        {
            result1 = result2 = float.NaN;
            if (IsZero(a)) {
                if (IsZero(b)) {
                    return 0;
                }
                result1 = result2 = -c / b;
                return 1;
            }
            float discriminant = b * b - 4f * a * c;
            if (discriminant < 0f) {
                return 0;
            }
            float root = Mathf.Sqrt(discriminant);
            result1 = (-b + root) / (2f * a);
            result2 = (-b - root) / (2f * a);
            return IsZero(discriminant) ? 1 : 2;
        }
    }
}
