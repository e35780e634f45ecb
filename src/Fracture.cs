/*
 * Breaks a set of mesh renderers into Voronoi-shaped debris chunks, using a voxel grid and pooled
 * Unity objects. TryRandomFractureObjects resets the shared triangle list and sizes and clears a
 * reused voxel buffer around the renderers. It then traces the renderers' triangles into the grid:
 * each triangle is linked into the voxel at the centre of its bounds, and the voxels under its
 * corners and centroid are flagged for colliders. Random sites are scattered over the grid and
 * each triangle-bearing voxel joins its nearest site. VoronoiSplitGeometry then builds one chunk
 * per site and source mesh filter, hides the triangles that belong to other chunks and attaches
 * voxel colliders. All working state is static, so calls must not overlap, and RecycleChunk
 * returns bodies and box colliders to the pools that CloneIntoChunk and CreateCollider draw from.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A Voronoi Diagram Shape Fracturer for Unity.
/// </summary>
public static class Fracture
{
    #region Private Fields

    /// <summary>
    /// Reused voxel grid, starting with room for 0x40000 voxels. AllocateGrid only ever replaces it
    /// with a larger array, so the grid from one fracture is overwritten by the next.
    /// </summary>
    static TVox[] _voxelsBuf = new TVox[0x40000];

    /// <summary>
    /// Pooled bodies whose own GameObject carries the MeshFilter; CloneIntoChunk uses them for
    /// sources with near-unit scale.
    /// </summary>
    static List<Rigidbody> _freeBodies = new List<Rigidbody>();
    /// <summary>
    /// Pooled bodies whose mesh sits on a child object, used for scaled sources.
    /// </summary>
    static List<Rigidbody> _freeScaledBodies = new List<Rigidbody>();
    /// <summary>
    /// Box colliders parked at FarAway, reused by CreateCollider before it creates new ones.
    /// </summary>
    static List<BoxCollider> _freeColliders = new List<BoxCollider>();
    /// <summary>
    /// Per-chunk mesh copies created through MeshFilter.mesh. CloneIntoChunk destroys a pooled
    /// body's mesh only if it is in this set, so a shared source mesh is never destroyed.
    /// </summary>
    static HashSet<Mesh> _chunkMeshes = new HashSet<Mesh>();

    /// <summary>
    /// Index 0 holds a default Tri that acts as the end-of-list marker: a Prev or LastTri of 0
    /// means "no more triangles", which is why HasTriangles tests for LastTri greater than 0.
    /// </summary>
    static List<Tri> _tris = new List<Tri>(4096)
    {
        default(Tri)
    };

    /// <summary>
    /// Parking position for pooled bodies and colliders so they stay out of the playing area.
    /// </summary>
    static readonly Vector3 FarAway = new Vector3(-999, -199, -999);

    #endregion Private Fields

    #region Private Classes

    /// <summary>
    /// Debris piece cut from one source MeshFilter for one Voronoi site. BodyTransform is the
    /// object with the Rigidbody, and Filter renders a mesh that starts as the source's shared
    /// mesh.
    /// </summary>
    class Chunk
    {
        public Transform BodyTransform;
        public MeshFilter Filter;
        /// <summary>
        /// One entry per submesh of the source mesh, in submesh order.
        /// </summary>
        public Subchunk[] Subchunks;
        public Transform Original;
    }
    #endregion Private Classes

    #region Private Structs

    struct Subchunk
    {
        /// <summary>
        /// Sized to the submesh's index count; the entry at a triangle's first index is set to 1
        /// when that triangle belongs to the chunk, and all other entries stay 0.
        /// </summary>
        public int[] TrisMask;
    }
    struct TVox
    {
        /// <summary>
        /// Set to 1 when a triangle touches this voxel, then decremented when a collider is
        /// created, so each flagged voxel produces at most one collider.
        /// </summary>
        public int HasCollider;
        public int VoronoiSite;
        /// <summary>
        /// LastTri is the head of this voxel's singly linked list in _tris, where 0 means the list
        /// is empty; NumTris counts the entries in that list.
        /// </summary>
        public int LastTri, NumTris;
    }
    struct Tri
    {
        /// <summary>
        /// Index in _tris of the triangle chained before this one, or 0 at the end of the chain.
        /// </summary>
        public int Prev;
        public MeshFilter Filter;
        public int Submesh;
        /// <summary>
        /// Offset of the triangle's first index in the submesh index list, always a multiple of 3.
        /// </summary>
        public int Index;
        /// <summary>
        /// Linear grid indices of the voxels under the three corners (A, B, C) and under the
        /// centroid (R).
        /// </summary>
        public int A, B, C, R;
    }
    #endregion Private Structs


    #region Private Methods

    /// <summary>
    /// Appends the triangle as the new head of a voxel's list and returns its slot, which the
    /// caller stores as the voxel's LastTri.
    /// </summary>
    static int ChainTri(Tri newTri, int prev)
    {
        newTri.Prev = prev;
        _tris.Add(newTri);
        return _tris.Count - 1;
    }
    /// <summary>
    /// Random.Range with ints excludes the maximum, so passing the grid size yields coordinates
    /// from 0 up to size minus one on each axis.
    /// </summary>
    static Vector3Int Vector3IntRandom(Vector3Int min, Vector3Int max)
    {
        return new Vector3Int(
            UnityEngine.Random.Range(min.x, max.x),
            UnityEngine.Random.Range(min.y, max.y),
            UnityEngine.Random.Range(min.z, max.z)
            );
    }
    static bool HasTriangles(TVox voxel)
    {
        return voxel.LastTri > 0;
    }
    /// <summary>
    /// Assigns each voxel that holds triangles to its nearest site by squared integer distance;
    /// empty voxels keep the site value left by clearing.
    /// </summary>
    static void VoronoiSplitBoxes(Vector3Int gridSz, TVox[] grid, Vector3Int[] sites)
    {
        Vector3Int size = Vector3Int.zero;
        // Advances with x fastest, then y, then z, matching the nesting of the loops below.
        int voxelIndex = 0;

        int num_sites = sites.Length;
        voxelIndex = 0;
        for (size.z = 0; size.z < gridSz.z; size.z++)
            for (size.y = 0; size.y < gridSz.y; size.y++)
                for (size.x = 0; size.x < gridSz.x; size.x++)
                {
                    if (HasTriangles(grid[voxelIndex]))
                    {

                        int closestIndex = 0;
                        int maxDist = (size - sites[0]).sqrMagnitude;
                        for (int siteIdx = 1; siteIdx < num_sites; siteIdx++)
                        {
                            int newDist = (size - sites[siteIdx]).sqrMagnitude;
                            // Only a strictly smaller distance replaces the current best, so ties
                            // go to the lower site index. Example: a voxel at (2,0,0) with sites
                            // (0,0,0) and (4,0,0) is 4 away from both and stays with site 0.
                            if (newDist < maxDist)
                            {
                                closestIndex = siteIdx;
                                maxDist = newDist;
                            }
                        }
                        grid[voxelIndex].VoronoiSite = closestIndex;
                    }
                    voxelIndex++;
                }
    }

    static void Destroy(GameObject go)
    {
        UnityEngine.Object.Destroy(go);
    }

    static void Destroy(Component c)
    {
        UnityEngine.Object.Destroy(c);
    }

    /// <summary>
    /// Returns a chunk's body to the pools and returns true. It returns false when the transform is
    /// null or has no Rigidbody.
    /// </summary>
    public static bool RecycleChunk(Transform chunk)
    {
        if (chunk)
        {
            var body = chunk.GetComponent<Rigidbody>();
            if (body)
            {
                // Making the body kinematic stops it from simulating while it is parked.
                body.isKinematic = true;

                foreach (var c in body.GetComponentsInChildren<BoxCollider>())
                {
                    // Box colliders are moved out of the body to its parent and parked, so the
                    // body can be reused without them.
                    c.transform.parent = body.transform.parent;
                    c.transform.position = FarAway;
                    c.transform.rotation = Quaternion.identity;
                    _freeColliders.Add(c);
                }
                foreach (var s in body.GetComponentsInChildren<SphereCollider>())
                    Destroy(s.gameObject);

                // A body that has the MeshFilter on itself is the unscaled layout; otherwise the
                // mesh lives on a child, which is the scaled layout built by CloneIntoChunk.
                if (body.GetComponent<MeshFilter>())
                {
                    body.transform.position = FarAway;
                    _freeBodies.Add(body);
                }
                else
                {
                    foreach (Transform child in body.transform)
                        child.position = FarAway;
                    _freeScaledBodies.Add(body);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the transform that carries the Rigidbody and outputs the filter that renders the
    /// chunk. When the source is scaled, these are different objects: a unit-scale parent and a
    /// child that carries the scale.
    /// </summary>
    public static Transform CloneIntoChunk(MeshFilter intactFilter, int voronoiSite, out MeshFilter chunkFilter)
    {
        MeshRenderer rend = null;
        MeshFilter filter = null;
        GameObject chunkObject = null;
        Transform root = null;

        Transform intactTransform = intactFilter.transform;
        MeshRenderer intactRenderer = intactTransform.GetComponent<MeshRenderer>();

        // Sources whose local scale differs from (1,1,1) by more than 0.1 in length use the scaled
        // layout. For example, (1,1,1.05) gives 0.0025 and counts as unscaled.
        var hasScaling = (intactTransform.localScale - Vector3.one).sqrMagnitude > 0.01f;
        if (hasScaling)
        {
            // Pops entries from the end of the pool and discards those whose objects were
            // destroyed, until a live body is found.
            for (int i = _freeScaledBodies.Count - 1; i >= 0; i--)
            {
                var b = _freeScaledBodies[i];
                _freeScaledBodies.RemoveAt(i);

                if (b && b.gameObject)
                {
                    root = b.transform;
                    chunkObject = root.GetComponentInChildren<MeshFilter>().gameObject;
                    b.isKinematic = false;
                    break;
                }
            }
        }
        else
        {
            for (int i = _freeBodies.Count - 1; i >= 0; i--)
            {
                var b = _freeBodies[i];
                _freeBodies.RemoveAt(i);

                if (b && b.gameObject)
                {
                    chunkObject = b.gameObject;
                    root = b.transform;
                    b.isKinematic = false;
                    break;
                }
            }
        }

        if (chunkObject)
        {
            filter = chunkObject.GetComponent<MeshFilter>();
            rend = chunkObject.GetComponent<MeshRenderer>();
            // Only a chunk's own mesh copy is destroyed; a warmed-up body still shares its source mesh.
            if (_chunkMeshes.Remove(filter.sharedMesh))
                UnityEngine.Object.Destroy(filter.sharedMesh);
        }
        else
        {
            chunkObject = new GameObject();
            filter = chunkObject.AddComponent<MeshFilter>();
            rend = chunkObject.AddComponent<MeshRenderer>();

            // The Rigidbody goes on a new parent with unit scale, and the scale is applied to the
            // mesh child at the end of this method.
            if (hasScaling)
            {
                var parent = new GameObject().transform;
                parent.localScale = Vector3.one;
                chunkObject.transform.parent = parent;
                root = parent;
            }
            else
            {
                root = chunkObject.transform;
            }
            root.gameObject.AddComponent<Rigidbody>();
        }

        // The chunk starts out rendering the intact mesh; VoronoiSplitGeometry later replaces it
        // with a trimmed copy.
        filter.sharedMesh = intactFilter.sharedMesh;
        rend.sharedMaterials = intactRenderer.sharedMaterials;
        chunkObject.transform.rotation = intactTransform.rotation;
        chunkObject.transform.position = intactTransform.position;
        chunkObject.transform.localScale = intactTransform.lossyScale;
        chunkFilter = filter;
        return root;
    }

    static void CreateCollider(
        int voxIndex,
        Vector3Int gridMin,
        Vector3Int gridSz,
        TVox[] grid,
        float voxelSize,
        Transform body,
        bool spheres)
    {
        // Does nothing once the voxel's flag has been used up, so a voxel shared by triangles of
        // several chunks gets one collider, given to the first chunk that reaches it.
        if (grid[voxIndex].HasCollider > 0)
        {
            Vector3Int gridPos = Boxify.GridCoord(voxIndex, gridSz);
            Collider collider = null;
            // Pooled box colliders are tried first, from the end of the list, skipping destroyed
            // ones; a reused collider gets a new size and a position at the voxel centre scaled by
            // voxelSize.
            for (int i = _freeColliders.Count - 1; i >= 0; i--)
            {
                var c = _freeColliders[i];
                _freeColliders.RemoveAt(i);
                if (c && c.gameObject)
                {
                    c.size = Boxify.GetColliderSizeBox(voxelSize);
                    c.transform.position = Boxify.GetVoxCenter(gridPos, gridMin) * voxelSize;
                    collider = c;
                    break;
                }
            }

            if (!collider)
            {
                if (spheres)
                    collider = Boxify.CreateVoxColliderSphere(gridPos, gridMin, voxelSize);
                else
                    collider = Boxify.CreateVoxColliderBox(gridPos, gridMin, voxelSize);
            }
            Boxify.ReparentVoxCollider(body, collider);
            grid[voxIndex].HasCollider--;
        }
    }


    /// <summary>
    /// Works in two passes. The first walks every voxel's triangle list and creates one Chunk per
    /// site and source MeshFilter, marking its triangles and adding colliders. The second gives
    /// each chunk its own mesh that keeps only its marked triangles.
    /// </summary>
    static Transform[] VoronoiSplitGeometry(
        float voxelSize,
        Vector3Int gridMin,
        Vector3Int gridSz,
        TVox[] grid,
        Vector3Int[] voronoiSites,
        bool sphereColliders = false,
        Transform root = null)
    {
        var newChunks = new List<Transform>();
        // When no parent is given, a new "Debris" object is placed at the grid origin in world
        // units.
        if (root == null)
        {
            root = new GameObject().transform;
            root.name = "Debris";
            root.transform.position = ((Vector3)gridMin) * voxelSize;
        }
        Dictionary<int, Dictionary<MeshFilter, Chunk>> chunksPerSite = new Dictionary<int, Dictionary<MeshFilter, Chunk>>();

        Vector3Int pos = Vector3Int.zero;
        for (pos.z = 0; pos.z < gridSz.z; pos.z++)
            for (pos.y = 0; pos.y < gridSz.y; pos.y++)
                for (pos.x = 0; pos.x < gridSz.x; pos.x++)
                {
                    var gridIdx = Boxify.GridIdx(pos, gridSz);
                    var voxel = grid[gridIdx];
                    if (HasTriangles(voxel))
                    {
                        if (!chunksPerSite.TryGetValue(voxel.VoronoiSite, out var chunksPerMesh))
                        {
                            chunksPerMesh = new Dictionary<MeshFilter, Chunk>();
                            chunksPerSite[voxel.VoronoiSite] = chunksPerMesh;
                        }
                        Chunk chunk = null;

                        int triStorageIdx = voxel.LastTri;
                        // Follows the voxel's list from its head back through Prev until it
                        // reaches the marker at index 0.
                        while (triStorageIdx > 0)
                        {
                            var tri = _tris[triStorageIdx];
                            if (!chunksPerMesh.TryGetValue(tri.Filter, out chunk))
                            {
                                Mesh mesh = tri.Filter.sharedMesh;
                                int numSubMeshes = mesh.subMeshCount;

                                chunk = new Chunk();

                                // Clone and set up a new chunk from the intact tri.Filter
                                // The new chunk shares the intact mesh
                                chunk.BodyTransform = CloneIntoChunk(
                                        tri.Filter,
                                        voxel.VoronoiSite,
                                        out chunk.Filter);
                                chunk.BodyTransform.parent = root;

                                // Create a fresh new chunk mesh TriMask binary struct.
                                // Will be populated as new render triangles are
                                // iterated through.
                                chunk.Subchunks = new Subchunk[numSubMeshes];
                                for (int s = 0; s < numSubMeshes; s++)
                                {
                                    chunk.Subchunks[s] = new Subchunk()
                                    {
                                        TrisMask = new int[(int)mesh.GetIndexCount(s)],
                                    };
                                }

                                chunk.Original = tri.Filter.transform;
                                chunksPerMesh[tri.Filter] = chunk;
                            }

                            // Tri.Index is the offset of the triangle's first index, the same
                            // offset the second pass checks.
                            chunk.Subchunks[tri.Submesh].TrisMask[tri.Index] = 1;

                            CreateCollider(tri.A, gridMin, gridSz, grid, voxelSize, chunk.BodyTransform, sphereColliders);
                            CreateCollider(tri.B, gridMin, gridSz, grid, voxelSize, chunk.BodyTransform, sphereColliders);
                            CreateCollider(tri.C, gridMin, gridSz, grid, voxelSize, chunk.BodyTransform, sphereColliders);
                            CreateCollider(tri.R, gridMin, gridSz, grid, voxelSize, chunk.BodyTransform, sphereColliders);

                            triStorageIdx = _tris[triStorageIdx].Prev;
                        }
                    }
                }

        var tempTris = new List<int>(4096);

        // For each new chunk
        // Iterate through the shared mesh and remove any tris not assigned to this chunk
        foreach (var chunksPerMesh in chunksPerSite)
        {
            int siteIdx = chunksPerMesh.Key;

            foreach (var fc in chunksPerMesh.Value)
            {
                MeshFilter filter = fc.Key;
                Chunk chunk = fc.Value;
                // Reading MeshFilter.mesh gives this chunk its own copy of the shared mesh; the
                // copy is recorded in _chunkMeshes so it is destroyed when the body is reused.
                Mesh mesh = chunk.Filter.mesh;
                _chunkMeshes.Add(mesh);

                for (int subMeshIdx = 0; subMeshIdx < chunk.Subchunks.Length; subMeshIdx++)
                {
                    Subchunk subMesh = chunk.Subchunks[subMeshIdx];

                    filter.sharedMesh.GetTriangles(tempTris, subMeshIdx);

                    int numTris = tempTris.Count;
                    // Twice the index count: the first half holds the kept triangles, and the
                    // second half holds the same triangles with their winding reversed, so each
                    // piece shows both faces.
                    var newTrisA = new int[numTris * 2];
                    tempTris.CopyTo(newTrisA, 0);

                    for (int i = 0; i < numTris; i += 3)
                    {
                        // A triangle not in this chunk is collapsed onto its first vertex, so it
                        // has zero area and draws nothing. For example, indices (4,5,6) become
                        // (4,4,4).
                        if (subMesh.TrisMask[i] == 0)
                        {
                            newTrisA[i + 1] = newTrisA[i];
                            newTrisA[i + 2] = newTrisA[i];
                        }
                    }
                    tempTris.CopyTo(newTrisA, numTris);
                    // Swaps the second and third index of each copy, reading from the first half,
                    // so collapsed triangles stay collapsed in the reversed half too.
                    for (int i = 0; i < numTris; i += 3)
                    {
                        int flippedIndex = i + numTris;
                        newTrisA[flippedIndex + 1] = newTrisA[i + 2];
                        newTrisA[flippedIndex + 2] = newTrisA[i + 1];
                    }

                    mesh.SetTriangles(newTrisA, subMeshIdx);
                }

                newChunks.Add(chunk.BodyTransform);
            }
        }
        return newChunks.ToArray();
    }
    /// <summary>
    /// Expects a, b and c already in grid space. It flags the voxels under the corners and centroid
    /// for colliders, and chains the triangle into the voxel at the centre of its bounding box.
    /// </summary>
    static void TraceTriangle(MeshFilter mf, int subMesh, int tri, Vector3Int gridSz, Vector3 a, Vector3 b, Vector3 c, TVox[] grid)

    {
        // Convert from continuous space to discrete
        int ax = Boxify.GridIdx(a.x, a.y, a.z, gridSz);
        int bx = Boxify.GridIdx(b.x, b.y, b.z, gridSz);
        int cx = Boxify.GridIdx(c.x, c.y, c.z, gridSz);

        Vector3 mid = (a + b + c) / 3;
        int rx = Boxify.GridIdx(mid.x, mid.y, mid.z, gridSz);

        // Mark the cells as needing colliders
        grid[ax].HasCollider = 1;
        grid[bx].HasCollider = 1;
        grid[cx].HasCollider = 1;
        grid[rx].HasCollider = 1;

        Vector3 min = new Vector3();
        Vector3 max = new Vector3();

        min.x = (Mathf.Min(a.x, Mathf.Min(b.x, c.x)));
        min.y = (Mathf.Min(a.y, Mathf.Min(b.y, c.y)));
        min.z = (Mathf.Min(a.z, Mathf.Min(b.z, c.z)));

        max.x = (Mathf.Max(a.x, Mathf.Max(b.x, c.x)));
        max.y = (Mathf.Max(a.y, Mathf.Max(b.y, c.y)));
        max.z = (Mathf.Max(a.z, Mathf.Max(b.z, c.z)));

        Vector3 midpoint = (min + max) / 2;
        int midIdx = Boxify.GridIdx(midpoint.x, midpoint.y, midpoint.z, gridSz);

        // Chain this triangle into the cell at the midpoint of its bounds
        TVox harvestChunk = grid[midIdx];

        Tri newTri = new Tri()
        {
            Filter = mf,
            Submesh = subMesh,
            Index = tri,
            A = ax,
            B = bx,
            C = cx,
            R = rx
        };

        harvestChunk.LastTri = ChainTri(newTri, harvestChunk.LastTri);
        harvestChunk.NumTris++;

        grid[midIdx] = harvestChunk;
    }

    /// <summary>
    /// Traces every triangle of the MeshFilters on the renderer's GameObject into the grid. It
    /// returns false only when there is no MeshFilter there, and it counts triangles from meshes
    /// that exist.
    /// </summary>
    static bool Insert(
        MeshRenderer rend,
        float voxelSize,
        Vector3Int gridMin,
        Vector3Int gridMax,
        TVox[] grid,
        out int numTrianglesProcessed)
    {
        numTrianglesProcessed = 0;

        var filters = rend.GetComponents<MeshFilter>();
        if (filters.Length == 0)
        {
            return false;
        }
        Vector3Int gridSz = Boxify.MinMaxToSize(gridMin, gridMax);
        Vector3 offset = (Vector3)gridMin;

        Vector3Int gridBoundsMin, gridBoundsMax;
        // Bounds of the renderer in grid cells, passed to GetTriangle for each triangle.
        Boxify.BoundsInGrid(rend.bounds.min, rend.bounds.max, gridMin, voxelSize, out gridBoundsMin, out gridBoundsMax);

        var triangles = new List<int>(4096);

        foreach (var filter in filters)
        {
            Mesh mesh = filter.sharedMesh;
            if (mesh)
            {
                Vector3[] vertices = mesh.vertices;

                for (int subMeshIdx = 0; subMeshIdx < mesh.subMeshCount; subMeshIdx++)
                {
                    mesh.GetTriangles(triangles, subMeshIdx);
                    int numTris = triangles.Count;
                    // Each triangle uses three indices, so an index count of 36 adds 12 triangles.
                    numTrianglesProcessed += numTris / 3;

                    for (int i = 0; i < numTris; i += 3)
                    {
                        Vector3 a, b, c;

                        Boxify.GetTriangle(
                        voxelSize,
                        rend.transform,
                        i,
                        triangles,
                        vertices,
                        offset,
                        gridBoundsMin,
                        gridBoundsMax,
                        out a,
                        out b,
                        out c);

                        // Passes i, the offset of the triangle's first index, which becomes
                        // Tri.Index.
                        TraceTriangle(filter, subMeshIdx, i, gridSz, a, b, c, grid);
                    }
                }
            }
        }
        return true;
    }

    static void TraceShell(MeshRenderer[] rends, float voxelSize, TVox[] grid, Vector3Int gridMin, Vector3Int gridMax, out int numTrianglesProcessed)

    {
        numTrianglesProcessed = 0;
        foreach (var rend in rends)
        {
            // The result of Insert is ignored, so renderers without a MeshFilter are simply
            // skipped.
            Insert(rend, voxelSize, gridMin, gridMax, grid, out int trianglesInserted);
            numTrianglesProcessed += trianglesInserted;
        }
    }

    /// <summary>
    /// Computes the grid bounds of the renderers and returns the shared buffer, cleared for the
    /// first x*y*z voxels. It returns false when the bounds cannot be found.
    /// </summary>
    static bool AllocateGrid(MeshRenderer[] rends, float voxelSize, out Vector3Int min, out Vector3Int max, out TVox[] grid)
    {
        if (Boxify.GetBoundsOfRenderers(rends, voxelSize, out min, out max))
        {
            Vector3Int gridSize = Boxify.MinMaxToSize(min, max);
            var gridVol = gridSize.x * gridSize.y * gridSize.z;

            if (gridVol > _voxelsBuf.Length)
            {
                Debug.Log("Fracture: Resizing voxel buffer to " + gridVol);
                // Probably far from optimal, but we won't be making smaller grids anyway.
                _voxelsBuf = new TVox[gridVol];
            }
            else
            {
                // Only the voxels this grid uses are cleared, because no index beyond the grid
                // volume is read.
                System.Array.Clear(_voxelsBuf, 0, gridVol);
            }


            grid = _voxelsBuf;
            return true;
        }

        Debug.Log("Fracture: No renderers in selection.");
        grid = null;
        return false;
    }


    /// <summary>
    /// Picks one site per 500 voxels, with a floor of 1, or of min(6, voxel count) when any side is
    /// under 15 voxels, and a ceiling of min(512, voxel count). For example, 20x20x20 gives
    /// 8000/500 = 16 sites, while 4x4x4 gives 64/500 = 0, which is raised to 6.
    /// </summary>
    static Vector3Int[] VoronoiGetRandomSites(Vector3Int gridSz, int seed = -1, int distribution = 500)
    {
        // A seed of 0 or more reseeds Unity's global random state; the default of -1 keeps the
        // current state.
        if (seed > -1)
        {
            Debug.Log("Fracture: Random seed: " + seed);
            UnityEngine.Random.InitState(seed);
        }

        int totVoxels = gridSz.x * gridSz.y * gridSz.z;
        int num_sites = totVoxels / distribution;

        // Small structures need a few sites to yield good debris shapes
        int minAmountOfSites = 1;
        if (Mathf.Min(gridSz.x, gridSz.y, gridSz.z) < 15)
        {
            minAmountOfSites = Mathf.Min(6, totVoxels);
        }

        Vector3Int[] voronoiSites = new Vector3Int[Mathf.Clamp(num_sites, minAmountOfSites, Mathf.Min(512, totVoxels))];
        for (int site = 0; site < voronoiSites.Length; site++)
            voronoiSites[site] = Vector3IntRandom(Vector3Int.zero, gridSz);

        return voronoiSites;
    }

    #endregion Private Methods

    #region Public Methods
    /// <summary>
    /// Returns false and outputs null when no renderer bounds are found. Otherwise it runs the
    /// whole pipeline in order and outputs the chunk body transforms.
    /// </summary>
    public static bool TryRandomFractureObjects(
        MeshRenderer[] rends,
        float voxelSize,
        out Transform[] newChunks,
        bool sphereColliders = false,
        Transform debrisParent = null,
        bool debugTrisCount = false)
    {
        // The triangle list must start each fracture with only the marker entry, because the voxel
        // lists are indices into it.
        _tris.Clear();
        _tris.Add(default(Tri));

        Vector3Int gridMin, gridMax, gridSz;
        if (AllocateGrid(rends, voxelSize, out gridMin, out gridMax, out var grid))
        {
            int numTrianglesProcessed = 0;
            TraceShell(rends, voxelSize, grid, gridMin, gridMax, out numTrianglesProcessed);

            gridSz = Boxify.MinMaxToSize(gridMin, gridMax);
            Vector3Int[] sites = VoronoiGetRandomSites(gridSz, -1, 500);

            VoronoiSplitBoxes(gridSz, grid, sites);
            newChunks = VoronoiSplitGeometry(voxelSize, gridMin, gridSz, grid, sites, sphereColliders, debrisParent);
            return true;
        }
        else
        {
            grid = null;
            gridSz = gridMin = gridMax = Vector3Int.zero;
            newChunks = null;
        }
        return false;
    }
    #endregion Public Methods
}
