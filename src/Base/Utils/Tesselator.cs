using System.Collections.Generic;
using UnityEngine;

namespace Base.Utils
{
    /// <summary>
    /// Builds meshes of boxes extruded along a path. Vertices are relative to the path's first
    /// point, where the object holding the mesh is put.
    /// </summary>
    public static class Tesselator
    {
        /// <summary>
        /// A box of the given width and height along the points, closed back to the first point
        /// when looped. Textures repeat along the length at the given scale.
        /// </summary>
        public static void ExtrudeBoxAlongSplineInMesh(Mesh mesh, Vector2 size, float textureScaleU, Vector3[] points, bool looped)
        {
            var builder = new BoxBuilder(points.Length > 0 ? points[0] : Vector3.zero, size);
            int count = looped ? points.Length : points.Length - 1;
            float distance = 0f;
            for (int i = 0; i < count; i++)
            {
                Vector3 from = points[i];
                Vector3 to = points[(i + 1) % points.Length];
                float length = (to - from).magnitude;
                builder.AddSegment(from, to, distance * textureScaleU, (distance + length) * textureScaleU);
                distance += length;
            }
            builder.Fill(mesh);
        }

        /// <summary>
        /// A dashed box along an arch of the given height from one point to another, in detail
        /// straight pieces; dashSize is the number of dashes and gaps along the arch. Gives the
        /// arch's length.
        /// </summary>
        public static void ExtrudeBoxAlongParableInMesh(Mesh mesh, float height, Vector3 from, Vector3 to, Vector2 textureScale, int detail, float dashSize, out float length)
        {
            detail = Mathf.Max(1, detail);
            var points = new Vector3[detail + 1];
            for (int i = 0; i <= detail; i++)
            {
                float t = (float)i / detail;
                points[i] = Vector3.Lerp(from, to, t) + Vector3.up * (4f * height * t * (1f - t));
            }
            length = 0f;
            for (int i = 0; i < detail; i++)
            {
                length += (points[i + 1] - points[i]).magnitude;
            }

            var builder = new BoxBuilder(from, textureScale);
            float dashLength = dashSize > 0f ? length / dashSize : length;
            float distance = 0f;
            for (int i = 0; i < detail; i++)
            {
                float segment = (points[i + 1] - points[i]).magnitude;
                if (dashLength <= 0f || Mathf.FloorToInt((distance + segment * 0.5f) / dashLength) % 2 == 0)
                {
                    builder.AddSegment(points[i], points[i + 1], distance, distance + segment);
                }
                distance += segment;
            }
            builder.Fill(mesh);
        }

        private class BoxBuilder
        {
            private readonly Vector3 _origin;
            private readonly Vector2 _size;
            private readonly List<Vector3> _vertices = new List<Vector3>();
            private readonly List<Vector3> _normals = new List<Vector3>();
            private readonly List<Vector2> _uvs = new List<Vector2>();
            private readonly List<int> _triangles = new List<int>();

            public BoxBuilder(Vector3 origin, Vector2 size)
            {
                _origin = origin;
                _size = size;
            }

            /// <summary>
            /// The four sides of a box piece; the ends stay open.
            /// </summary>
            public void AddSegment(Vector3 from, Vector3 to, float u0, float u1)
            {
                Vector3 dir = (to - from).normalized;
                if (dir == Vector3.zero)
                {
                    return;
                }
                Vector3 side = Vector3.Cross(Vector3.up, dir);
                if (side.sqrMagnitude < 1e-6f)
                {
                    side = Vector3.Cross(Vector3.forward, dir);
                }
                side = side.normalized * (_size.x * 0.5f);
                Vector3 up = Vector3.Cross(dir, side).normalized * (_size.y * 0.5f);
                Vector3[] corners = { up + side, up - side, -up - side, -up + side };
                for (int face = 0; face < 4; face++)
                {
                    Vector3 a = corners[face];
                    Vector3 b = corners[(face + 1) % 4];
                    Vector3 normal = (a + b).normalized;
                    int start = _vertices.Count;
                    _vertices.Add(from + a - _origin);
                    _vertices.Add(from + b - _origin);
                    _vertices.Add(to + b - _origin);
                    _vertices.Add(to + a - _origin);
                    for (int k = 0; k < 4; k++)
                    {
                        _normals.Add(normal);
                    }
                    _uvs.Add(new Vector2(u0, 0f));
                    _uvs.Add(new Vector2(u0, 1f));
                    _uvs.Add(new Vector2(u1, 1f));
                    _uvs.Add(new Vector2(u1, 0f));
                    _triangles.AddRange(new[] { start, start + 2, start + 1, start, start + 3, start + 2 });
                }
            }

            public void Fill(Mesh mesh)
            {
                mesh.Clear();
                mesh.vertices = _vertices.ToArray();
                mesh.normals = _normals.ToArray();
                mesh.uv = _uvs.ToArray();
                mesh.triangles = _triangles.ToArray();
                mesh.RecalculateBounds();
            }
        }
    }
}
