// Stand-in of the Unity engine's Mesh: holds vertices, normals, uvs and submesh triangles in memory, and works out its bounds.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private List<int[]> _submeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        /// <summary>
        /// normals and uv keep and hand out the very array given, with no length check; Unity's
        /// properties copy on get and set and reject an array whose length differs from
        /// vertexCount.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }
        public bool isReadable => true;
        public int vertexCount => _vertices.Length;

        public int subMeshCount
        {
            get => _submeshes.Count;
            set
            {
                while (_submeshes.Count < value) _submeshes.Add(new int[0]);
                if (value >= 0 && _submeshes.Count > value) _submeshes.RemoveRange(value, _submeshes.Count - value);
            }
        }

        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] s in _submeshes) all.AddRange(s);
                return all.ToArray();
            }
            set => _submeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
        }

        public uint GetIndexCount(int submesh) => (uint)_submeshes[submesh].Length;

        public int[] GetTriangles(int submesh) => (int[])_submeshes[submesh].Clone();

        public void GetTriangles(List<int> triangles, int submesh)
        {
            triangles.Clear();
            triangles.AddRange(_submeshes[submesh]);
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            // An index past the end grows subMeshCount here; Unity rejects an out-of-range submesh
            // index instead.
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            _submeshes[submesh] = (int[])triangles.Clone();
        }

        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);

        public void Clear()
        {
            _vertices = new Vector3[0];
            normals = new Vector3[0];
            uv = new Vector2[0];
            _submeshes = new List<int[]> { new int[0] };
            bounds = default;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        internal void CopyFrom(Mesh source)
        {
            _vertices = (Vector3[])source._vertices.Clone();
            normals = (Vector3[])source.normals.Clone();
            uv = (Vector2[])source.uv.Clone();
            _submeshes = new List<int[]>();
            foreach (int[] s in source._submeshes) _submeshes.Add((int[])s.Clone());
            bounds = source.bounds;
        }
    }
}
