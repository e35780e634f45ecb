/*
 * Configurable physics query built on Unity's Physics API. Callers set Ray, SetLine or SetOverlap,
 * optionally a Box, Sphere or Capsule shape, and a layer mask, filter and ordering, then call
 * Cast, which fills Results. Without a shape it raycasts; a shape with no travel becomes an
 * overlap test, and otherwise the shape is swept. Shape positions are offset by Ray.origin.
 * Non-allocating queries write into static arrays shared by every instance, and their hits are
 * copied into Results straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Utils;
using Base.Utils.Dbg;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels
{
    public struct CastHit
    {
        /// <summary>
        /// Default value with no collider and zero vectors.
        /// </summary>
        public static readonly CastHit Empty;
        public Collider Collider;
        public Vector3 Point;
        public Vector3 Normal;

        /// <summary>
        /// Copies the collider, point and normal out of a RaycastHit.
        /// </summary>
        public CastHit(RaycastHit hit)
        {
            Collider = hit.collider;
            Point = hit.point;
            Normal = hit.normal;
        }
    }

    /// <summary>
    /// One result of a PhysicsCast: either a full RaycastHit from a cast (HitIsValid true) or only
    /// a collider from an overlap (HitIsValid false). In the overlap case, Normal and Distance read
    /// the zeros of a default hit.
    /// </summary>
    public struct CastResult
    {
        public PhysicsCast Cast;
        private RaycastHit _hit;
        public bool HitIsValid;
        public Collider Collider;
        public RaycastHit Hit => _hit;
        /// <summary>
        /// Overlap results have no hit, so the body is taken from the collider's attached rigidbody.
        /// </summary>
        public Rigidbody Rigidbody => HitIsValid ? _hit.rigidbody : Collider.attachedRigidbody;

        public Transform Transform => !HitIsValid ? Collider.transform : _hit.transform;

        public Vector3 Point
        {
            get
            {
                // Overlap results carry no contact point, so an error is logged and the zero
                // default point is still returned.
                if (!HitIsValid)
                    Debug.LogError("PhysicsCast: Invalid hit on " + Collider, Collider);
                return _hit.point;
            }
        }

        public Vector3 Normal => _hit.normal;
        public float Distance => _hit.distance;
        /// <summary>
        /// A default CastResult has no collider and so counts as invalid.
        /// </summary>
        public bool IsValid => Collider != null;

        public CastResult(PhysicsCast cast, Collider collider)
        {
            Cast = cast;
            _hit = new RaycastHit();
            HitIsValid = false;
            Collider = collider;
        }

        public CastResult(PhysicsCast cast, RaycastHit hit)
        {
            Cast = cast;
            _hit = hit;
            HitIsValid = true;
            Collider = hit.collider;
        }

        public CastHit GetCastHit()
        {
            return new CastHit(Hit);
        }
    }

    public class PhysicsCast
    {
        /// <summary>
        /// Starting length of both static caches before any doubling.
        /// </summary>
        private const int _initialCacheSize = 256;
        public const float MaxDistanceInit = 100000.0f;

        public static DbgContext CtxPhysicsCast = new DbgContext(
            DbgUtil.CtxGeneral,
            nameof(PhysicsCast),
            DbgContextOption.AutoRelease
        );

        /// <summary>
        /// The value -1 sets every bit, so all layers are queried; triggers are ignored by default.
        /// </summary>
        public int LayerMask = -1;
        public QueryTriggerInteraction QueryTrigger = QueryTriggerInteraction.Ignore;
        public bool SingleResult = true;
        public List<CastResult> Results = new List<CastResult>();
        public Func<CastResult, float> OrderByFunc;
        public Func<CastResult, bool> FilterPredicate;
        public Ray Ray;
        public float MaxDistance = MaxDistanceInit;
        /// <summary>
        /// Holds a boxed Sphere, Capsule or Box. Each typed property returns null when the stored
        /// shape is a different type, and assigning any of them replaces the shape.
        /// </summary>
        protected object _shape;
        public object Shape { get { return _shape; } set { _shape = value; } }
        public Sphere? Sphere { get { return _shape as Sphere?; } set { _shape = value; } }
        public Capsule? Capsule { get { return _shape as Capsule?; } set { _shape = value; } }
        public Box? Box { get { return _shape as Box?; } set { _shape = value; } }
        /// <summary>
        /// These buffers are static, so all instances share them. A buffer that comes back full is
        /// treated as possibly truncated: it is replaced with one twice as long and the query is
        /// repeated.
        /// </summary>
        private static Collider[] _colliderCache = new Collider[_initialCacheSize];
        private static RaycastHit[] _raycastHitCache = new RaycastHit[_initialCacheSize];
        /// <summary>
        /// Number of valid entries written by the last non-allocating query.
        /// </summary>
        private int _hitCount;

        /// <summary>
        /// Shared by all instances; Cast sets its CompareFunc just before each sort.
        /// </summary>
        private static FuncComparator<CastResult,float> _comparator = new FuncComparator<CastResult, float>();

        /// <summary>
        /// Cached delegate, so that SetOrderByDistance does not create a new delegate on every
        /// call.
        /// </summary>
        private Func<CastResult, float> _orderByDistance;

        public bool HasResults { get { return Results.Count > 0; } }

        /// <summary>
        /// Restores every query setting to its default but keeps Results, so the outcome of the
        /// last Cast stays readable.
        /// </summary>
        public void Reset()
        {
            LayerMask = -1;
            QueryTrigger = QueryTriggerInteraction.Ignore;
            SingleResult = true;
            OrderByFunc = null;
            FilterPredicate = null;
            Ray = new Ray();
            MaxDistance = MaxDistanceInit;
            _shape = null;
        }

        /// <summary>
        /// Example: src (0,0,0) and dst (0,0,10) give MaxDistance 10 and direction (0,0,1). A
        /// near-zero length leaves a zero direction, which IsOverlap treats as an overlap when a
        /// shape is set.
        /// </summary>
        public void SetLine(Vector3 src, Vector3 dst)
        {
            Ray.origin = src;
            var offset = dst - src;
            MaxDistance = offset.magnitude;
            if (Utl.IsZero(MaxDistance, 1e-05f))
            {
                Ray.direction = Vector3.zero;
                return;
            }

            Ray.direction = offset / MaxDistance;
        }

        /// <summary>
        /// A zero direction and zero distance turn a shaped query into an overlap test at pos.
        /// </summary>
        public void SetOverlap(Vector3 pos)
        {
            Ray.origin = pos;
            Ray.direction = Vector3.zero;
            MaxDistance = 0;
        }

        public void SetOrderByDistance()
        {
            if (_orderByDistance == null)
                _orderByDistance = OrderByDistance;
            OrderByFunc = _orderByDistance;
        }

        protected void CastSingleOrAll()
        {
            // The single-hit engine queries are used only when there is no filter, because the
            // filter might reject the one hit returned. With a filter, every hit is gathered and
            // Cast trims the list to one afterwards.
            if (SingleResult && FilterPredicate == null)
            {
                if (_shape == null)
                {
                    if (Raycast(out RaycastHit hit))
                        Results.Add(new CastResult(this, hit));
                }
                else if (Box != null)
                {
                    if (CastBox(out RaycastHit hit))
                        Results.Add(new CastResult(this, hit));
                }
                else if (Sphere != null)
                {
                    if (CastSphere(out RaycastHit hit))
                        Results.Add(new CastResult(this, hit));
                }
                else if (CastCapsule(out RaycastHit hit))
                    Results.Add(new CastResult(this, hit));
            }
            else
            {
                if (_shape == null)
                    RaycastAll();
                else if (Box != null)
                    CastBoxAll();
                else if (Sphere != null)
                    CastSphereAll();
                else
                    CastCapsuleAll();
                // Cast has already cleared Results, so reserving exactly the hit count avoids
                // growth while copying from the shared cache.
                Results.Capacity = _hitCount;
                for (var i = 0; i < _hitCount; ++i)
                    Results.Add(new CastResult(this, _raycastHitCache[i]));
            }
        }

        public bool IsOverlap()
        {
            // A shape with no distance or no direction cannot be swept, so it is tested in place.
            // A plain ray is never an overlap.
            return _shape != null && (Utl.IsZero(MaxDistance, 1e-05f) || Utl.IsZero(Ray.direction, 1e-05f));
        }

        protected void OverlapOrCast()
        {
            if (IsOverlap())
            {
                if (Box != null)
                    OverlapBox();
                else if (Sphere != null)
                    OverlapSphere();
                else
                    OverlapCapsule();
                Results.Capacity = _hitCount;
                for (var i = 0; i < _hitCount; ++i)
                    Results.Add(new CastResult(this, _colliderCache[i]));
            }
            else
                CastSingleOrAll();
        }

        private void OverlapBox()
        {
            while (true)
            {
                var box = Box.Value;
                // The box is placed at Center offset by Ray.origin. The loop repeats with a
                // doubled cache while the hit count equals the cache length.
                _hitCount = Physics.OverlapBoxNonAlloc(box.Center + Ray.origin, box.Extents, _colliderCache, box.Rotation, LayerMask, QueryTrigger);
                if (_hitCount < _colliderCache.Length)
                    break;
                _colliderCache = new Collider[_colliderCache.Length * 2];
            }
        }

        private bool CastBox(out RaycastHit hit)
        {
            var box = Box.Value;
            return Physics.BoxCast(box.Center + Ray.origin, box.Extents, Ray.direction, out hit, box.Rotation, MaxDistance, LayerMask, QueryTrigger);
        }

        private void CastBoxAll()
        {
            while (true)
            {
                var box = Box.Value;
                _hitCount = Physics.BoxCastNonAlloc(box.Center + Ray.origin, box.Extents, Ray.direction, _raycastHitCache, box.Rotation, MaxDistance, LayerMask, QueryTrigger);
                if (_hitCount < _raycastHitCache.Length)
                    break;
                _raycastHitCache = new RaycastHit[_raycastHitCache.Length * 2];
            }
        }

        private void OverlapSphere()
        {
            while (true)
            {
                var sphere = Sphere.Value;
                _hitCount = Physics.OverlapSphereNonAlloc(sphere.c + Ray.origin, sphere.r, _colliderCache, LayerMask, QueryTrigger);
                if (_hitCount < _colliderCache.Length)
                    break;
                _colliderCache = new Collider[_colliderCache.Length * 2];
            }
        }

        private bool CastSphere(out RaycastHit hit)
        {
            var sphere = Sphere.Value;
            return Physics.SphereCast(sphere.c + Ray.origin, sphere.r, Ray.direction, out hit, MaxDistance, LayerMask, QueryTrigger);
        }

        private void CastSphereAll()
        {
            while (true)
            {
                var sphere = Sphere.Value;
                _hitCount = Physics.SphereCastNonAlloc(sphere.c + Ray.origin, sphere.r, Ray.direction, _raycastHitCache, MaxDistance, LayerMask, QueryTrigger);
                if (_hitCount < _raycastHitCache.Length)
                    break;
                _raycastHitCache = new RaycastHit[_raycastHitCache.Length * 2];
            }
        }

        private void OverlapCapsule()
        {
            while (true)
            {
                var capsule = Capsule.Value;
                // Both capsule end points are offset by Ray.origin.
                _hitCount = Physics.OverlapCapsuleNonAlloc(capsule.p0 + Ray.origin, capsule.p1 + Ray.origin, capsule.r, _colliderCache, LayerMask, QueryTrigger);
                if (_hitCount < _colliderCache.Length)
                    break;
                _colliderCache = new Collider[_colliderCache.Length * 2];
            }
        }

        private bool CastCapsule(out RaycastHit hit)
        {
            var capsule = Capsule.Value;
            return Physics.CapsuleCast(capsule.p0 + Ray.origin, capsule.p1 + Ray.origin, capsule.r, Ray.direction, out hit, MaxDistance, LayerMask, QueryTrigger);
        }

        private void CastCapsuleAll()
        {
            while (true)
            {
                var capsule = Capsule.Value;
                _hitCount = Physics.CapsuleCastNonAlloc(capsule.p0 + Ray.origin, capsule.p1 + Ray.origin, capsule.r, Ray.direction, _raycastHitCache, MaxDistance, LayerMask, QueryTrigger);
                if (_hitCount < _raycastHitCache.Length)
                    break;
                _raycastHitCache = new RaycastHit[_raycastHitCache.Length * 2];
            }
        }

        private bool Raycast(out RaycastHit hit)
        {
            hit = new RaycastHit();
            // Only the single-raycast path checks for NaN or infinite input; such a ray logs an
            // error and counts as no hit.
            if (Utl.IsNaN(Ray.origin) || float.IsInfinity(Ray.origin.x) || float.IsInfinity(Ray.origin.y) || float.IsInfinity(Ray.origin.z))
            {
                Debug.LogError("Ray origin infinite or Nan: " + Ray.origin);
                return false;
            }

            if (Utl.IsNaN(Ray.direction) || float.IsInfinity(Ray.direction.x) || float.IsInfinity(Ray.direction.y) || float.IsInfinity(Ray.direction.z))
            {
                Debug.LogError("Ray direction infinite or Nan: " + Ray.direction);
                return false;
            }

            return Physics.Raycast(Ray, out hit, MaxDistance, LayerMask, QueryTrigger);
        }

        private void RaycastAll()
        {
            while (true)
            {
                // The all-hits queries return hits in no guaranteed order; only OrderByFunc sorts
                // them.
                _hitCount = Physics.RaycastNonAlloc(Ray, _raycastHitCache, MaxDistance, LayerMask, QueryTrigger);
                if (_hitCount < _raycastHitCache.Length)
                    break;
                _raycastHitCache = new RaycastHit[_raycastHitCache.Length * 2];
            }
        }

        public float OrderByDistance(CastResult result)
        {
            // Casts use the hit distance. Overlap results use the distance from Ray.origin to the
            // collider's transform position, not to its surface.
            return result.HitIsValid ? result.Distance : (result.Collider.transform.position - Ray.origin).magnitude;
        }

        public bool Cast()
        {
            // The order matters: gather, filter, sort, then trim. With SingleResult, the kept
            // result is the first one after filtering and ordering; with no OrderByFunc, it is the
            // first one the engine returned.
            Results.Clear();
            OverlapOrCast();
            if (FilterPredicate != null)
                Results.Filter(FilterPredicate);
            if (OrderByFunc != null)
            {
                _comparator.CompareFunc = OrderByFunc;
                Results.Sort(_comparator);
            }
            if (SingleResult && Results.Count > 1)
                Results.RemoveRange(1, Results.Count - 1);
            return Results.Count > 0;
        }

        public bool CastAndReset()
        {
            // Returns whether anything was hit and leaves the instance ready for reuse.
            var anyHit = Cast();
            Reset();
            return anyHit;
        }

        public PhysicsCast Clone()
        {
            // MemberwiseClone shares reference members, so Results is then copied to keep the
            // clone's Cast from clearing the original's list.
            var physicsCast = (PhysicsCast)MemberwiseClone();
            physicsCast.UnshareMembers();
            return physicsCast;
        }

        private void UnshareMembers()
        {
            Results = Results.ToList();
        }

        public void DrawRaycast(Color lineColor, Color hitsColor, float duration = 1f)
        {
            // Draws the ray out to MaxDistance and a cross at each result. Reading Point on an
            // overlap result logs an error.
            DbgUtil.DrawLine(CtxPhysicsCast, Ray.origin, Ray.GetPoint(MaxDistance), lineColor, duration);
            foreach (var result in Results)
                DbgUtil.DrawCross(CtxPhysicsCast, result.Point, result.Normal, duration, hitsColor, 0.25f);
        }

        public void DrawRaycast(DbgContext context, Color lineColor, Color hitsColor, float duration = 1f)
        {
            // Same as above, but with a caller-given context and smaller crosses (0.05 instead of
            // 0.25).
            DbgUtil.DrawLine(context, Ray.origin, Ray.GetPoint(MaxDistance), lineColor, duration);
            foreach (var result in Results)
                DbgUtil.DrawCross(context, result.Point, result.Normal, duration, hitsColor, 0.05f);
        }
    }
}
