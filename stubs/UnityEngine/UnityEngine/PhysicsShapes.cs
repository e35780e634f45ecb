// Stand-in of the Unity engine's physics: the plain convex shapes that colliders and queries are made of (a point, a
// segment, a box or a triangle, each grown by a radius), their distance (GJK, in doubles) and the sweep of one shape
// along a line against another (conservative advancement to the separating plane).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's physics runs in PhysX with single-precision floats, while these shapes and every
    /// query on them work in doubles, so hit distances, points and normals can differ slightly from
    /// the engine's.
    /// </summary>
    internal struct D3
    {
        public double x, y, z;

        public D3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static D3 From(Vector3 v) => new D3(v.x, v.y, v.z);
        public Vector3 ToVector3() => new Vector3((float)x, (float)y, (float)z);
        public static D3 operator +(D3 a, D3 b) => new D3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static D3 operator -(D3 a, D3 b) => new D3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static D3 operator -(D3 a) => new D3(-a.x, -a.y, -a.z);
        public static D3 operator *(D3 a, double s) => new D3(a.x * s, a.y * s, a.z * s);
        public static double Dot(D3 a, D3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static D3 Cross(D3 a, D3 b) => new D3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public double SqrLength => x * x + y * y + z * z;
        public double Length => Math.Sqrt(SqrLength);
    }

    internal enum ShapeKind
    {
        Point,
        Segment,
        Box,
        Triangle
    }

    /// <summary>A convex core (point, segment, oriented box or triangle) grown by a radius.</summary>
    internal sealed class Shape
    {
        public ShapeKind Kind;
        /// <summary>The point; the segment's ends; the triangle's corners; the box's centre.</summary>
        public D3 A, B, C;
        /// <summary>The box's unit axes and half sizes along them.</summary>
        public D3 X, Y, Z, Half;
        public double Radius;

        public static Shape Point(D3 p, double radius) => new Shape { Kind = ShapeKind.Point, A = p, Radius = radius };

        public static Shape Segment(D3 a, D3 b, double radius) => new Shape { Kind = ShapeKind.Segment, A = a, B = b, Radius = radius };

        /// <summary>
        /// A triangle has no side: the distance and sweep queries reach it from either face.
        /// Unity's raycasts skip the back faces of mesh colliders by default, since
        /// Physics.queriesHitBackfaces starts as false, so in the engine a ray from behind a mesh
        /// triangle misses it.
        /// </summary>
        public static Shape Triangle(D3 a, D3 b, D3 c) => new Shape { Kind = ShapeKind.Triangle, A = a, B = b, C = c };

        public static Shape Box(Vector3 center, Vector3 halfExtents, Quaternion rotation)
        {
            if (rotation.x == 0f && rotation.y == 0f && rotation.z == 0f && rotation.w == 0f) rotation = Quaternion.identity;
            return new Shape
            {
                Kind = ShapeKind.Box,
                A = D3.From(center),
                X = D3.From(rotation * Vector3.right),
                Y = D3.From(rotation * Vector3.up),
                Z = D3.From(rotation * Vector3.forward),
                Half = new D3(Math.Abs(halfExtents.x), Math.Abs(halfExtents.y), Math.Abs(halfExtents.z))
            };
        }

        public D3 Center => Kind == ShapeKind.Segment ? (A + B) * 0.5 : Kind == ShapeKind.Triangle ? (A + B + C) * (1.0 / 3.0) : A;

        /// <summary>The core's farthest point along d.</summary>
        public D3 Support(D3 d)
        {
            switch (Kind)
            {
                case ShapeKind.Segment:
                    return D3.Dot(A, d) >= D3.Dot(B, d) ? A : B;
                case ShapeKind.Triangle:
                    double da = D3.Dot(A, d), db = D3.Dot(B, d), dc = D3.Dot(C, d);
                    return da >= db && da >= dc ? A : db >= dc ? B : C;
                case ShapeKind.Box:
                    return A + X * (D3.Dot(X, d) >= 0 ? Half.x : -Half.x) + Y * (D3.Dot(Y, d) >= 0 ? Half.y : -Half.y) + Z * (D3.Dot(Z, d) >= 0 ? Half.z : -Half.z);
                default:
                    return A;
            }
        }

        /// <summary>The world axis-aligned bounds of the shape with its radius.</summary>
        public void GetBounds(out D3 min, out D3 max)
        {
            switch (Kind)
            {
                case ShapeKind.Box:
                    D3 e = new D3(
                        Math.Abs(X.x) * Half.x + Math.Abs(Y.x) * Half.y + Math.Abs(Z.x) * Half.z,
                        Math.Abs(X.y) * Half.x + Math.Abs(Y.y) * Half.y + Math.Abs(Z.y) * Half.z,
                        Math.Abs(X.z) * Half.x + Math.Abs(Y.z) * Half.y + Math.Abs(Z.z) * Half.z);
                    min = A - e;
                    max = A + e;
                    break;
                case ShapeKind.Segment:
                    min = new D3(Math.Min(A.x, B.x), Math.Min(A.y, B.y), Math.Min(A.z, B.z));
                    max = new D3(Math.Max(A.x, B.x), Math.Max(A.y, B.y), Math.Max(A.z, B.z));
                    break;
                case ShapeKind.Triangle:
                    min = new D3(Math.Min(A.x, Math.Min(B.x, C.x)), Math.Min(A.y, Math.Min(B.y, C.y)), Math.Min(A.z, Math.Min(B.z, C.z)));
                    max = new D3(Math.Max(A.x, Math.Max(B.x, C.x)), Math.Max(A.y, Math.Max(B.y, C.y)), Math.Max(A.z, Math.Max(B.z, C.z)));
                    break;
                default:
                    min = max = A;
                    break;
            }
            D3 r = new D3(Radius, Radius, Radius);
            min = min - r;
            max = max + r;
        }

        /// <summary>The shape with its box or radius made smaller by tol: a touch is no overlap.</summary>
        public Shape Shrunk(double tol)
        {
            Shape s = (Shape)MemberwiseClone();
            if (Radius > tol) s.Radius = Radius - tol;
            else if (Kind == ShapeKind.Box) s.Half = new D3(Math.Max(0, Half.x - tol), Math.Max(0, Half.y - tol), Math.Max(0, Half.z - tol));
            return s;
        }
    }

    internal static class ShapeQuery
    {
        /// <summary>How far apart shapes are still said to touch.</summary>
        public const double Tolerance = 1e-4;

        /// <summary>The distance between the cores of a (moved by offset) and b, with their closest points; 0 when they meet.</summary>
        public static double Distance(Shape a, D3 offset, Shape b, out D3 pa, out D3 pb)
        {
            D3[] w = new D3[4], sa = new D3[4], sb = new D3[4];
            double[] lambda = new double[4];
            D3 v = a.Center + offset - b.Center;
            if (v.SqrLength < 1e-24) v = new D3(1, 0, 0);
            int n = 0;
            sa[0] = a.Support(-v) + offset;
            sb[0] = b.Support(v);
            w[0] = sa[0] - sb[0];
            lambda[0] = 1;
            n = 1;
            v = w[0];
            bool touching = false;
            for (int iteration = 0; iteration < 64; iteration++)
            {
                double vv = v.SqrLength;
                if (vv < 1e-20)
                {
                    touching = true;
                    break;
                }
                D3 na = a.Support(-v) + offset, nb = b.Support(v);
                D3 nw = na - nb;
                if (vv - D3.Dot(v, nw) <= 1e-12 * vv) break;
                bool repeated = false;
                for (int i = 0; i < n; i++)
                {
                    if ((w[i] - nw).SqrLength < 1e-24) repeated = true;
                }
                if (repeated) break;
                w[n] = nw;
                sa[n] = na;
                sb[n] = nb;
                n++;
                n = Closest(w, sa, sb, lambda, n, out D3 next);
                if (n == 4)
                {
                    touching = true;
                    break;
                }
                if (vv - next.SqrLength <= 1e-14 * vv)
                {
                    v = next;
                    break;
                }
                v = next;
            }
            pa = default;
            pb = default;
            for (int i = 0; i < n; i++)
            {
                pa = pa + sa[i] * lambda[i];
                pb = pb + sb[i] * lambda[i];
            }
            return touching ? 0 : v.Length;
        }

        /// <summary>Whether a and b overlap by more than the tolerance (a touch does not count).</summary>
        public static bool Overlaps(Shape a, Shape b)
        {
            Shape shrunk = b.Shrunk(Tolerance);
            bool shrank = shrunk.Radius != b.Radius || b.Kind == ShapeKind.Box;
            double reach = a.Radius + shrunk.Radius - (shrank ? 0 : Tolerance);
            double distance = Distance(a, default, shrunk, out _, out _);
            return reach > 0 ? distance < reach : shrank && reach == 0 && distance < 1e-9;
        }

        /// <summary>
        /// Sweeps a along the unit direction dir, up to maxDistance, against b. startsInside: a overlaps b where it starts
        /// (no hit is given then). Otherwise the travel to the first touch, the point on b's surface and b's normal there.
        /// A shape that only touches b and moves along it or away does not hit it.
        /// </summary>
        public static bool Sweep(Shape a, D3 dir, double maxDistance, Shape b, out bool startsInside, out double distance, out D3 point, out D3 normal)
        {
            distance = 0;
            point = default;
            normal = -dir;
            if (a.Kind == ShapeKind.Point && a.Radius == 0 && (b.Kind == ShapeKind.Box || b.Kind == ShapeKind.Point))
            {
                return b.Kind == ShapeKind.Box
                    ? RayBox(a.A, dir, maxDistance, b, out startsInside, out distance, out point, out normal)
                    : RaySphere(a.A, dir, maxDistance, b, out startsInside, out distance, out point, out normal);
            }
            startsInside = Overlaps(a, b);
            if (startsInside) return false;
            // Swept against b made smaller by a skin, so that the nearest points stay apart and give a normal at a touch.
            Shape shrunk = b.Shrunk(Tolerance);
            double skin = shrunk.Radius != b.Radius || b.Kind == ShapeKind.Box ? Tolerance : 0;
            double reach = a.Radius + shrunk.Radius + skin;
            double t = 0;
            for (int iteration = 0; iteration < 100; iteration++)
            {
                double d = Distance(a, dir * t, shrunk, out D3 pa, out D3 pb) - reach;
                D3 n = pa - pb;
                double length = n.Length;
                if (length < 1e-12)
                {
                    distance = t;
                    point = pb;
                    return t <= maxDistance;
                }
                n = n * (1.0 / length);
                double approach = -D3.Dot(dir, n);
                if (approach <= 1e-9) return false;
                if (d <= Tolerance)
                {
                    distance = Math.Max(0, t + d / approach);
                    normal = n;
                    point = pb + n * (shrunk.Radius + skin);
                    return distance <= maxDistance;
                }
                t += (d - Tolerance * 0.5) / approach;
                if (t > maxDistance) return false;
            }
            return false;
        }

        /// <summary>A ray against a box by its slabs; from inside (deeper than the tolerance) it misses.</summary>
        private static bool RayBox(D3 origin, D3 dir, double maxDistance, Shape box, out bool startsInside, out double distance, out D3 point, out D3 normal)
        {
            D3 rel = origin - box.A;
            double[] o = { D3.Dot(rel, box.X), D3.Dot(rel, box.Y), D3.Dot(rel, box.Z) };
            double[] d = { D3.Dot(dir, box.X), D3.Dot(dir, box.Y), D3.Dot(dir, box.Z) };
            double[] h = { box.Half.x, box.Half.y, box.Half.z };
            D3[] axes = { box.X, box.Y, box.Z };
            distance = 0;
            point = default;
            normal = -dir;
            startsInside = Math.Abs(o[0]) < h[0] - Tolerance && Math.Abs(o[1]) < h[1] - Tolerance && Math.Abs(o[2]) < h[2] - Tolerance;
            if (startsInside) return false;
            double tEnter = double.NegativeInfinity, tExit = double.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12)
                {
                    if (Math.Abs(o[i]) > h[i]) return false;
                    continue;
                }
                double t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                D3 n = axes[i] * (d[i] > 0 ? -1.0 : 1.0);
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    normal = n;
                }
                tExit = Math.Min(tExit, t2);
            }
            if (tEnter > tExit || tExit < 0 || tEnter > maxDistance) return false;
            distance = Math.Max(0, tEnter);
            point = origin + dir * distance;
            return true;
        }

        /// <summary>A ray against a sphere; from inside (deeper than the tolerance) it misses.</summary>
        private static bool RaySphere(D3 origin, D3 dir, double maxDistance, Shape sphere, out bool startsInside, out double distance, out D3 point, out D3 normal)
        {
            D3 rel = origin - sphere.A;
            distance = 0;
            point = default;
            normal = -dir;
            double r = sphere.Radius;
            startsInside = rel.Length < r - Tolerance;
            if (startsInside) return false;
            double b = D3.Dot(rel, dir), c = rel.SqrLength - r * r, disc = b * b - c;
            if (disc < 0) return false;
            double t = -b - Math.Sqrt(disc);
            if (t < 0) t = c <= 0 ? 0 : double.NaN;
            if (double.IsNaN(t) || t > maxDistance) return false;
            distance = t;
            point = origin + dir * t;
            D3 n = point - sphere.A;
            normal = n.Length > 1e-12 ? n * (1.0 / n.Length) : -dir;
            return true;
        }

        /// <summary>
        /// The point of the simplex (n points) nearest the origin, with its weights; the simplex is cut down to the
        /// points that carry it, and 4 comes back when the origin is inside the tetrahedron.
        /// </summary>
        private static int Closest(D3[] w, D3[] sa, D3[] sb, double[] lambda, int n, out D3 v)
        {
            switch (n)
            {
                case 1:
                    lambda[0] = 1;
                    v = w[0];
                    return 1;
                case 2:
                {
                    D3 ab = w[1] - w[0];
                    double t = -D3.Dot(w[0], ab) / Math.Max(ab.SqrLength, 1e-300);
                    if (t <= 0) return Keep(w, sa, sb, lambda, out v, (0, 1));
                    if (t >= 1) return Keep(w, sa, sb, lambda, out v, (1, 1));
                    return Keep(w, sa, sb, lambda, out v, (0, 1 - t), (1, t));
                }
                case 3:
                    return Triangle(w, sa, sb, lambda, 0, 1, 2, out v);
                default:
                {
                    if (InsideTetrahedron(w))
                    {
                        lambda[0] = lambda[1] = lambda[2] = lambda[3] = 0.25;
                        v = default;
                        return 4;
                    }
                    int[][] faces = { new[] { 0, 1, 2 }, new[] { 0, 1, 3 }, new[] { 0, 2, 3 }, new[] { 1, 2, 3 } };
                    double best = double.MaxValue;
                    D3[] bw = null, bsa = null, bsb = null;
                    double[] bl = null;
                    int bn = 0;
                    v = default;
                    foreach (int[] f in faces)
                    {
                        D3[] tw = (D3[])w.Clone(), tsa = (D3[])sa.Clone(), tsb = (D3[])sb.Clone();
                        double[] tl = new double[4];
                        int tn = Triangle(tw, tsa, tsb, tl, f[0], f[1], f[2], out D3 tv);
                        if (tv.SqrLength < best)
                        {
                            best = tv.SqrLength;
                            bw = tw;
                            bsa = tsa;
                            bsb = tsb;
                            bl = tl;
                            bn = tn;
                            v = tv;
                        }
                    }
                    Array.Copy(bw, w, 4);
                    Array.Copy(bsa, sa, 4);
                    Array.Copy(bsb, sb, 4);
                    Array.Copy(bl, lambda, 4);
                    return bn;
                }
            }
        }

        private static bool InsideTetrahedron(D3[] w)
        {
            int[][] faces = { new[] { 0, 1, 2, 3 }, new[] { 0, 1, 3, 2 }, new[] { 0, 2, 3, 1 }, new[] { 1, 2, 3, 0 } };
            foreach (int[] f in faces)
            {
                D3 normal = D3.Cross(w[f[1]] - w[f[0]], w[f[2]] - w[f[0]]);
                double side = D3.Dot(normal, w[f[3]] - w[f[0]]);
                double origin = D3.Dot(normal, -w[f[0]]);
                if (side * origin < 0 || side == 0) return false;
            }
            return true;
        }

        /// <summary>The nearest point of triangle (i, j, k) to the origin, by its Voronoi regions.</summary>
        private static int Triangle(D3[] w, D3[] sa, D3[] sb, double[] lambda, int i, int j, int k, out D3 v)
        {
            D3 a = w[i], b = w[j], c = w[k];
            D3 ab = b - a, ac = c - a;
            double d1 = D3.Dot(ab, -a), d2 = D3.Dot(ac, -a);
            if (d1 <= 0 && d2 <= 0) return Keep(w, sa, sb, lambda, out v, (i, 1));
            double d3 = D3.Dot(ab, -b), d4 = D3.Dot(ac, -b);
            if (d3 >= 0 && d4 <= d3) return Keep(w, sa, sb, lambda, out v, (j, 1));
            double vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0)
            {
                double t = d1 / (d1 - d3);
                return Keep(w, sa, sb, lambda, out v, (i, 1 - t), (j, t));
            }
            double d5 = D3.Dot(ab, -c), d6 = D3.Dot(ac, -c);
            if (d6 >= 0 && d5 <= d6) return Keep(w, sa, sb, lambda, out v, (k, 1));
            double vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0)
            {
                double t = d2 / (d2 - d6);
                return Keep(w, sa, sb, lambda, out v, (i, 1 - t), (k, t));
            }
            double va = d3 * d6 - d5 * d4;
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0)
            {
                double t = (d4 - d3) / ((d4 - d3) + (d5 - d6));
                return Keep(w, sa, sb, lambda, out v, (j, 1 - t), (k, t));
            }
            double denominator = 1.0 / (va + vb + vc);
            double lv = vb * denominator, lw = vc * denominator;
            return Keep(w, sa, sb, lambda, out v, (i, 1 - lv - lw), (j, lv), (k, lw));
        }

        private static int Keep(D3[] w, D3[] sa, D3[] sb, double[] lambda, out D3 v, params (int index, double weight)[] kept)
        {
            D3[] ow = (D3[])w.Clone(), osa = (D3[])sa.Clone(), osb = (D3[])sb.Clone();
            v = default;
            for (int m = 0; m < kept.Length; m++)
            {
                w[m] = ow[kept[m].index];
                sa[m] = osa[kept[m].index];
                sb[m] = osb[kept[m].index];
                lambda[m] = kept[m].weight;
                v = v + w[m] * kept[m].weight;
            }
            return kept.Length;
        }
    }
}
