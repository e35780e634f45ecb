// Stand-in of the Unity engine's Mesh: holds vertices, normals, uvs, colours and submesh triangles in memory, and works out its bounds.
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

        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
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
            set
            {
                _submeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
            }
        }

        public int[] GetTriangles(int submesh) => (int[])_submeshes[submesh].Clone();

        public int[] GetIndices(int submesh) => GetTriangles(submesh);

        public uint GetIndexCount(int submesh) => (uint)_submeshes[submesh].Length;

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            _submeshes[submesh] = (int[])triangles.Clone();
        }

        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();

        public void GetVertices(List<Vector3> result)
        {
            result.Clear();
            result.AddRange(_vertices);
        }

        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel == 0) uv = uvs.ToArray();
            else uv2 = uvs.ToArray();
        }

        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();

        public void Clear()
        {
            _vertices = new Vector3[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
            colors = new Color[0];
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
                min = new Vector3(System.Math.Min(min.x, v.x), System.Math.Min(min.y, v.y), System.Math.Min(min.z, v.z));
                max = new Vector3(System.Math.Max(max.x, v.x), System.Math.Max(max.y, v.y), System.Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals() { }

        public void RecalculateTangents() { }

        public void UploadMeshData(bool markNoLongerReadable) { }

        internal void CopyFrom(Mesh source)
        {
            _vertices = (Vector3[])source._vertices.Clone();
            normals = (Vector3[])source.normals.Clone();
            tangents = (Vector4[])source.tangents.Clone();
            uv = (Vector2[])source.uv.Clone();
            uv2 = (Vector2[])source.uv2.Clone();
            colors = (Color[])source.colors.Clone();
            boneWeights = (BoneWeight[])source.boneWeights.Clone();
            bindposes = (Matrix4x4[])source.bindposes.Clone();
            _submeshes = new List<int[]>();
            foreach (int[] s in source._submeshes) _submeshes.Add((int[])s.Clone());
            bounds = source.bounds;
        }
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }
}
