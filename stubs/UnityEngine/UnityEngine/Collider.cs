// Stand-in of the Unity engine's Collider: keeps its settings; physics queries hit it by its plain shape in world space
// (Physics.cs), and nothing is simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        /// <summary>Every collider made and not yet destroyed, in the order made.</summary>
        internal static readonly List<Collider> Live = new List<Collider>();

        private Bounds? _bounds;

        public Collider()
        {
            lock (Live) Live.Add(this);
        }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public PhysicMaterial material { get => sharedMaterial; set => sharedMaterial = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The world axis-aligned bounds of the shape: set ones, else those of its world shapes.</summary>
        public Bounds bounds
        {
            get
            {
                if (_bounds.HasValue) return _bounds.Value;
                List<Shape> shapes = QueryShapes();
                if (shapes.Count == 0) return new Bounds(transform.position, Vector3.zero);
                shapes[0].GetBounds(out D3 min, out D3 max);
                foreach (Shape shape in shapes)
                {
                    shape.GetBounds(out D3 lo, out D3 hi);
                    min = new D3(System.Math.Min(min.x, lo.x), System.Math.Min(min.y, lo.y), System.Math.Min(min.z, lo.z));
                    max = new D3(System.Math.Max(max.x, hi.x), System.Math.Max(max.y, hi.y), System.Math.Max(max.z, hi.z));
                }
                Bounds result = default;
                result.SetMinMax(min.ToVector3(), max.ToVector3());
                return result;
            }
            set => _bounds = value;
        }

        private ShapeCache _shapes;

        /// <summary>The shape in world space, by the transform's position, rotation and scale.</summary>
        internal virtual List<Shape> WorldShapes() => new List<Shape>();

        /// <summary>What the shape is made of besides the transform; null: made afresh each time.</summary>
        internal virtual object ShapeKey => null;

        /// <summary>The world shapes, made again only when the pose or the shape's settings changed.</summary>
        internal List<Shape> QueryShapes()
        {
            object shapeKey = ShapeKey;
            if (shapeKey == null) return WorldShapes();
            Transform t = transform;
            var key = (t.position, t.rotation, t.lossyScale, shapeKey);
            ShapeCache cache = _shapes;
            if (cache == null || !key.Equals(cache.Key))
            {
                _shapes = cache = new ShapeCache { Key = key, Shapes = WorldShapes() };
            }
            return cache.Shapes;
        }

        private sealed class ShapeCache
        {
            public (Vector3, Quaternion, Vector3, object) Key;
            public List<Shape> Shapes;
        }

        /// <summary>A ray against this collider alone, whether or not it is enabled; a ray that starts inside misses.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Physics.CastAgainst(this, Shape.Point(D3.From(ray.origin), 0), ray.direction, maxDistance, out hitInfo, out _);

        /// <summary>The point of the collider nearest to position (position itself when it is inside).</summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            Shape probe = Shape.Point(D3.From(position), 0);
            double best = double.MaxValue;
            Vector3 result = position;
            foreach (Shape shape in QueryShapes())
            {
                double distance = ShapeQuery.Distance(probe, default, shape, out D3 p, out D3 onShape) - shape.Radius;
                if (distance <= 0) return position;
                if (distance < best)
                {
                    best = distance;
                    D3 toward = p - onShape;
                    result = (onShape + toward * (shape.Radius / toward.Length)).ToVector3();
                }
            }
            return result;
        }

        internal Vector3 WorldScale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }

        internal Shape WorldBox(Vector3 center, Vector3 size)
        {
            return Shape.Box(transform.TransformPoint(center), Vector3.Scale(size, WorldScale) * 0.5f, transform.rotation);
        }
    }
}
