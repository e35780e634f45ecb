// Stand-in of the Unity engine's Physics: nothing is simulated, but casts and overlaps hit the colliders that exist in the
// loaded scenes (enabled, on active objects) by their plain shapes (PhysicsShapes.cs), by layer mask, trigger setting and
// distance, nearest first. A cast that starts inside a collider does not hit it, but for the shape casts' NonAlloc forms,
// which report it at distance 0, as the engine does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        /// <summary>
        /// This does nothing here, unlike Unity, where it applies pending Transform changes to the
        /// physics scene before later queries.
        /// </summary>
        public static void SyncTransforms() { }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(Ray(origin), direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(Ray(origin), direction, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(Ray(ray.origin), ray.direction, maxDistance, layerMask, queryTriggerInteraction, false), results);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(Shape.Point(D3.From(origin), radius), direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(Shape.Point(D3.From(origin), radius), direction, maxDistance, layerMask, queryTriggerInteraction, true), results);

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(Capsule(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static int CapsuleCastNonAlloc(Vector3 point1, Vector3 point2, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(Capsule(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction, true), results);

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(Shape.Box(center, halfExtents, orientation), direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(Shape.Box(center, halfExtents, orientation), direction, maxDistance, layerMask, queryTriggerInteraction, true), results);

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Box(center, halfExtents, orientation), layerMask, queryTriggerInteraction, true).Count > 0;

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Box(center, halfExtents, orientation), layerMask, queryTriggerInteraction, false).ToArray();

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Overlap(Shape.Box(center, halfExtents, orientation), mask, queryTriggerInteraction, false), results);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Point(D3.From(position), radius), layerMask, queryTriggerInteraction, false).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Overlap(Shape.Point(D3.From(position), radius), layerMask, queryTriggerInteraction, false), results);

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Capsule(point0, point1, radius), layerMask, queryTriggerInteraction, false).ToArray();

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Overlap(Capsule(point0, point1, radius), layerMask, queryTriggerInteraction, false), results);

        // ---- the queries ----

        private static Shape Ray(Vector3 origin) => Shape.Point(D3.From(origin), 0);

        private static Shape Capsule(Vector3 point0, Vector3 point1, float radius) => Shape.Segment(D3.From(point0), D3.From(point1), radius);

        /// <summary>The colliders that a query with this mask and trigger setting may hit: enabled, on active objects of loaded scenes.</summary>
        private static List<Collider> Candidates(int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var found = new List<Collider>();
            lock (Collider.Live)
            {
                Collider.Live.RemoveAll(c => c.destroyed);
                foreach (Collider collider in Collider.Live)
                {
                    GameObject go = collider.gameObject;
                    if (!collider.enabled || go == null || go.dormant || (layerMask & (1 << go.layer)) == 0) continue;
                    // Only Ignore drops triggers, so UseGlobal acts as Collide. Unity reads
                    // Physics.queriesHitTriggers for UseGlobal; that setting's default is true, so
                    // results match only at the default.
                    if (collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                    if (go.activeInHierarchy && go.scene.isLoaded) found.Add(collider);
                }
            }
            return found;
        }

        /// <summary>Every collider hit by the query swept along direction, nearest first, one hit a collider.</summary>
        internal static List<RaycastHit> Cast(Shape query, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction, bool reportStartOverlaps)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || float.IsNaN(maxDistance) || maxDistance < 0f) return hits;
            foreach (Collider collider in Candidates(layerMask, queryTriggerInteraction))
            {
                if (CastAgainst(collider, query, direction, maxDistance, out RaycastHit hit, out bool startsInside))
                {
                    hits.Add(hit);
                }
                else if (startsInside && reportStartOverlaps)
                {
                    hits.Add(new RaycastHit { collider = collider, normal = -direction.normalized, distance = 0f, point = Vector3.zero });
                }
            }
            // Unity gives the hits of RaycastAll and of the NonAlloc forms in no set order, and a
            // results array that is too short keeps an arbitrary subset. Here they are always
            // sorted nearest first, so Fill keeps the nearest ones.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        /// <summary>The query swept against one collider's shapes: its nearest hit, or whether it starts inside.</summary>
        internal static bool CastAgainst(Collider collider, Shape query, Vector3 direction, float maxDistance, out RaycastHit hit, out bool startsInside)
        {
            hit = default;
            startsInside = false;
            D3 dir = D3.From(direction);
            double length = dir.Length;
            if (length < 1e-9) return false;
            dir = dir * (1.0 / length);
            query.GetBounds(out D3 qMin, out D3 qMax);
            D3 qCenter = (qMin + qMax) * 0.5, qExtents = (qMax - qMin) * 0.5;
            double best = double.MaxValue;
            foreach (Shape shape in collider.QueryShapes())
            {
                shape.GetBounds(out D3 min, out D3 max);
                D3 grow = qExtents + new D3(ShapeQuery.Tolerance, ShapeQuery.Tolerance, ShapeQuery.Tolerance);
                if (!SegmentHitsBox(qCenter, dir, maxDistance, min - grow, max + grow)) continue;
                if (ShapeQuery.Sweep(query, dir, maxDistance, shape, out bool inside, out double distance, out D3 point, out D3 normal))
                {
                    if (distance < best)
                    {
                        best = distance;
                        hit = new RaycastHit { collider = collider, point = point.ToVector3(), normal = normal.ToVector3(), distance = (float)distance };
                    }
                }
                else if (inside)
                {
                    startsInside = true;
                }
            }
            if (startsInside) return false;
            return best < double.MaxValue;
        }

        /// <summary>Every collider that the query overlaps (a touch does not count); first only: stop at the first.</summary>
        internal static List<Collider> Overlap(Shape query, int layerMask, QueryTriggerInteraction queryTriggerInteraction, bool firstOnly)
        {
            var found = new List<Collider>();
            query.GetBounds(out D3 qMin, out D3 qMax);
            foreach (Collider collider in Candidates(layerMask, queryTriggerInteraction))
            {
                foreach (Shape shape in collider.QueryShapes())
                {
                    shape.GetBounds(out D3 min, out D3 max);
                    if (qMax.x < min.x || qMax.y < min.y || qMax.z < min.z || qMin.x > max.x || qMin.y > max.y || qMin.z > max.z) continue;
                    if (ShapeQuery.Overlaps(query, shape))
                    {
                        found.Add(collider);
                        break;
                    }
                }
                if (firstOnly && found.Count > 0) break;
            }
            return found;
        }

        /// <summary>Whether the segment from origin along the unit dir, up to length, meets the box.</summary>
        private static bool SegmentHitsBox(D3 origin, D3 dir, double length, D3 min, D3 max)
        {
            double tMin = 0, tMax = length;
            double[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z }, lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                double t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            return true;
        }

        private static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        private static int Fill<T>(List<T> found, T[] results)
        {
            int count = Math.Min(found.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = found[i];
            return count;
        }
    }
}
