// Stand-in of the Unity engine's MeshCollider: its mesh's triangles placed by the transform, or, for a mesh with no
// triangles, the box of the mesh's bounds.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public MeshColliderCookingOptions cookingOptions { get; set; }

        internal override List<Shape> WorldShapes()
        {
            var shapes = new List<Shape>();
            if (sharedMesh == null) return shapes;
            Vector3[] vertices = sharedMesh.vertices;
            int[] triangles = sharedMesh.triangles;
            if (vertices.Length == 0 || triangles.Length < 3)
            {
                Bounds b = sharedMesh.bounds;
                shapes.Add(WorldBox(b.center, b.size));
                return shapes;
            }
            var world = new D3[vertices.Length];
            for (int i = 0; i < vertices.Length; i++) world[i] = D3.From(transform.TransformPoint(vertices[i]));
            for (int i = 0; i + 2 < triangles.Length; i += 3) shapes.Add(Shape.Triangle(world[triangles[i]], world[triangles[i + 1]], world[triangles[i + 2]]));
            return shapes;
        }
    }

    [System.Flags]
    public enum MeshColliderCookingOptions
    {
        None = 0
    }
}
