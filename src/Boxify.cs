using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Voxel grid helpers. Grid coordinates are world positions divided by the voxel size; a grid
/// spans the cells from its min to its max corner, both included, and its cells are numbered x
/// first, then y, then z.
/// </summary>
public static class Boxify
{
    public static Vector3Int MinMaxToSize(Vector3Int min, Vector3Int max)
    {
        return max - min + Vector3Int.one;
    }

    public static int GridIdx(Vector3Int pos, Vector3Int gridSz)
    {
        return pos.x + pos.y * gridSz.x + pos.z * gridSz.x * gridSz.y;
    }

    /// <summary>
    /// The cell holding a point in grid space; points outside fall into the nearest edge cell.
    /// </summary>
    public static int GridIdx(float x, float y, float z, Vector3Int gridSz)
    {
        var pos = new Vector3Int(
            Mathf.Clamp(Mathf.FloorToInt(x), 0, gridSz.x - 1),
            Mathf.Clamp(Mathf.FloorToInt(y), 0, gridSz.y - 1),
            Mathf.Clamp(Mathf.FloorToInt(z), 0, gridSz.z - 1));
        return GridIdx(pos, gridSz);
    }

    public static Vector3Int GridCoord(int index, Vector3Int gridSz)
    {
        int layer = gridSz.x * gridSz.y;
        return new Vector3Int(index % gridSz.x, index % layer / gridSz.x, index / layer);
    }

    /// <summary>
    /// The centre of the cell in grid coordinates; times the voxel size it is a world position.
    /// </summary>
    public static Vector3 GetVoxCenter(Vector3Int gridPos, Vector3Int gridMin)
    {
        return (Vector3)(gridPos + gridMin) + Vector3.one * 0.5f;
    }

    public static Vector3 GetColliderSizeBox(float voxelSize)
    {
        return Vector3.one * voxelSize;
    }

    public static Collider CreateVoxColliderBox(Vector3Int gridPos, Vector3Int gridMin, float voxelSize)
    {
        var go = new GameObject("VoxCollider");
        go.transform.position = GetVoxCenter(gridPos, gridMin) * voxelSize;
        var box = go.AddComponent<BoxCollider>();
        box.size = GetColliderSizeBox(voxelSize);
        return box;
    }

    public static Collider CreateVoxColliderSphere(Vector3Int gridPos, Vector3Int gridMin, float voxelSize)
    {
        var go = new GameObject("VoxCollider");
        go.transform.position = GetVoxCenter(gridPos, gridMin) * voxelSize;
        var sphere = go.AddComponent<SphereCollider>();
        sphere.radius = voxelSize * 0.5f;
        return sphere;
    }

    /// <summary>
    /// Moves the collider under the body, keeping its place in the world.
    /// </summary>
    public static void ReparentVoxCollider(Transform body, Collider collider)
    {
        collider.transform.SetParent(body, true);
    }

    /// <summary>
    /// The grid cells, relative to the grid's min corner, of a world-space box.
    /// </summary>
    public static void BoundsInGrid(Vector3 min, Vector3 max, Vector3Int gridMin, float voxelSize, out Vector3Int boundsMin, out Vector3Int boundsMax)
    {
        boundsMin = FloorToCell(min / voxelSize) - gridMin;
        boundsMax = FloorToCell(max / voxelSize) - gridMin;
    }

    /// <summary>
    /// The corners of the triangle starting at index i, in grid space relative to the offset and
    /// kept inside the given cells.
    /// </summary>
    public static void GetTriangle(float voxelSize, Transform transform, int i, List<int> triangles, Vector3[] vertices, Vector3 offset,
        Vector3Int boundsMin, Vector3Int boundsMax, out Vector3 a, out Vector3 b, out Vector3 c)
    {
        a = ToGrid(transform.TransformPoint(vertices[triangles[i]]));
        b = ToGrid(transform.TransformPoint(vertices[triangles[i + 1]]));
        c = ToGrid(transform.TransformPoint(vertices[triangles[i + 2]]));

        Vector3 ToGrid(Vector3 world)
        {
            Vector3 p = world / voxelSize - offset;
            return Vector3.Max((Vector3)boundsMin, Vector3.Min(p, (Vector3)boundsMax + Vector3.one * 0.999f));
        }
    }

    /// <summary>
    /// The cells that hold all the renderers; false when there are none.
    /// </summary>
    public static bool GetBoundsOfRenderers(IList<MeshRenderer> renderers, float voxelSize, out Vector3Int min, out Vector3Int max)
    {
        if (!GetBoundsOfRenderers(renderers, out Bounds bounds))
        {
            min = max = Vector3Int.zero;
            return false;
        }
        min = FloorToCell(bounds.min / voxelSize);
        max = FloorToCell(bounds.max / voxelSize);
        return true;
    }

    private static Vector3Int FloorToCell(Vector3 p)
    {
        return new Vector3Int(Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.y), Mathf.FloorToInt(p.z));
    }

    public static bool GetBoundsOfRenderers<T>(IList<T> renderers, out Bounds bounds) where T : Renderer
    {
        bounds = new Bounds();
        bool any = false;
        foreach (T renderer in renderers)
        {
            if (!renderer)
                continue;
            if (any)
                bounds.Encapsulate(renderer.bounds);
            else
                bounds = renderer.bounds;
            any = true;
        }
        return any;
    }

    public static bool GetBoundsOfColliders(IList<Collider> colliders, out Bounds bounds)
    {
        bounds = new Bounds();
        bool any = false;
        foreach (Collider collider in colliders)
        {
            if (!collider)
                continue;
            if (any)
                bounds.Encapsulate(collider.bounds);
            else
                bounds = collider.bounds;
            any = true;
        }
        return any;
    }

    /// <summary>
    /// The world-space centre of the mesh's bounds.
    /// </summary>
    public static Vector3 GetGeomCenter(MeshFilter filter)
    {
        return filter.transform.TransformPoint(filter.sharedMesh.bounds.center);
    }
}
