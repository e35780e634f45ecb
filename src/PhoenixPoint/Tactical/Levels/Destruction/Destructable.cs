/*
 * Makes a mesh object breakable piece by piece by cutting its renderer bounds into a 2D grid of
 * tiles across two of its axes, with the third axis as its thickness. Init picks the axes and tile
 * height and files each triangle's index-buffer position under the tile that holds its centre. It
 * then gives each filled tile an aim point and damage receiver, and replays any serialized
 * removals. Hits, area damage and FullDestroy only mark tiles as doomed. A coroutine removes the
 * whole batch the next frame by collapsing triangles, refreshing the collider, spawning effects
 * and edge decor, and requesting a nav update.
 */
using Base;
using Base.Core;
using Base.Eventus;
using Base.Levels;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels.Design;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
	[SerializeType(InheritCustomCreateFrom = typeof(DestructableBase))]
	public class Destructable : DestructableBase
	{
		/// <summary>
		/// Material used for effects and decor: OverrideMaterialDef when set, else the
		/// TacObjectDef's DestructableMaterial, else null. The tests compare plain references
		/// rather than using Unity's overloaded null check.
		/// </summary>
		private DestructableMaterialDef MaterialDef
		{
			get
			{
				DestructableMaterialDef materialDef = this.OverrideMaterialDef;
				if (object.ReferenceEquals(materialDef, null))
				{
					TacObjectDef tacObjectDef = this.TacObjectDef;
					if (object.ReferenceEquals(tacObjectDef, null))
					{
						return null;
					}
					materialDef = tacObjectDef.DestructableMaterial;
				}
				return materialDef;
			}
		}

		/// <summary>
		/// Mesh bounds scaled by the lossy scale, giving the object's size in its own axes without
		/// the rotation that world-space renderer bounds include. It needs a MeshFilter with a
		/// mesh.
		/// </summary>
		private Vector3 GetFilterSize()
		{
			MeshFilter meshFilter = base.GetComponent<MeshFilter>();
			return Vector3.Scale(base.transform.lossyScale, meshFilter.sharedMesh.bounds.size);
		}

		/// <summary>
		/// True when the side is within UnitEps of a whole number from either side. For example,
		/// 2.0005 gives a fraction of 0.0005, and 1.9995 gives 1 - 0.9995 = 0.0005, so both pass.
		/// </summary>
		private static bool IsUnit(float side)
		{
			float fraction = Mathf.Repeat(side, 1f);
			return fraction < Destructable.UnitEps || 1f - fraction < Destructable.UnitEps;
		}

		/// <summary>
		/// Exactly two whole-number sides mark a slab tiled in 1 x 1 squares, with the third side
		/// as thickness. Size (4, 0.2, 3) counts x and z and passes, while (3, 2.4, 0.2) counts
		/// only x and fails. Three whole sides also fail.
		/// </summary>
		private static bool HasSquareTiles(Vector3 sz)
		{
			int unitSides = 0;
			for (int i = 0; i < 3; i++)
			{
				if (Destructable.IsUnit(sz[i]))
				{
					unitSides++;
				}
			}
			return unitSides == 2;
		}

		/// <summary>
		/// Maps an offset from the grid origin to tile coordinates. The first grid axis is taken as
		/// is, since tiles there are one unit wide; the second is divided by tileHeight before
		/// flooring. Offset (1.7, 1.3, 0) with axes {0,1,2} and tileHeight 0.6 gives floor(1.7)=1
		/// and floor(2.17)=2, so tile (1,2).
		/// </summary>
		private static Vector2Int WorldToGridVec(float tileHeight, int[] axes, Vector3 vec)
		{
			return Vector2Int.FloorToInt(new Vector2(vec[axes[0]], vec[axes[1]] / tileHeight));
		}

		/// <summary>
		/// Turns a grid step into a world offset with no origin added. With axes {0,1,2} and
		/// tileHeight 0.6, step (1,1) becomes (1, 0.6, 0), and the thickness axis stays zero.
		/// </summary>
		private static Vector3 GridToWorldVec(float tileHeight, int[] axes, Vector3 gridMin, Vector3 gridSize, Vector2Int vec)
		{
			float firstAxisOffset = (float)vec[0];
			float secondAxisOffset = vec[1] * tileHeight;
			Vector3 offset = Vector3.zero;
			offset[axes[0]] = firstAxisOffset;
			offset[axes[1]] = secondAxisOffset;
			offset[axes[2]] = 0f;
			return offset;
		}

		/// <summary>
		/// World centre of a tile: origin plus index plus half a tile on each grid axis, and the
		/// middle of the thickness axis. With axes {0,1,2}, tileHeight 0.6, gridMin (10,0,5) and a
		/// z size of 0.2, tile (1,2) gives (11.5, 1.5, 5.1).
		/// </summary>
		private static Vector3 GridToWorld(float tileHeight, int[] axes, Vector3 gridMin, Vector3 gridSize, Vector2Int pos)
		{
			float firstAxisOffset = (float)pos[0];
			float secondAxisOffset = pos[1] * tileHeight;
			Vector3 tileCentre = Vector3.zero;
			tileCentre[axes[0]] = firstAxisOffset + gridMin[axes[0]] + 0.5f;
			tileCentre[axes[1]] = secondAxisOffset + gridMin[axes[1]] + 0.5f * tileHeight;
			tileCentre[axes[2]] = 0f + gridMin[axes[2]] + gridSize[axes[2]] / 2f;
			return tileCentre;
		}

		/// <summary>
		/// Clamps into the box shrunk by 0.002 on each side, so a point on the max face floors into
		/// the last tile rather than one past it. With a width of 3, a point on the far face
		/// becomes 2.998, which is tile 2.
		/// </summary>
		public static Vector3 ClampToBox(Vector3 v, Vector3 min, Vector3 max)
		{
			return new Vector3(Mathf.Clamp(v.x, min.x + 0.002f, max.x - 0.002f), Mathf.Clamp(v.y, min.y + 0.002f, max.y - 0.002f), Mathf.Clamp(v.z, min.z + 0.002f, max.z - 0.002f));
		}

		/// <summary>
		/// Row-major index with x fastest and no range check. Tile is a struct, so this returns a
		/// copy, and changes must be written back with SetTile.
		/// </summary>
		private Destructable.Tile GetTile(Vector2Int gridPos)
		{
			return this._grid[gridPos.x + gridPos.y * this._gridSize.x];
		}

		private void SetTile(Vector2Int gridPos, Destructable.Tile tile)
		{
			this._grid[gridPos.x + gridPos.y * this._gridSize.x] = tile;
		}

		/// <summary>
		/// Puts a random template on the edge of tile pos that faces the removed tile at pos - dir.
		/// It sits half a tile back along dir (scaled by tileHeight on the second axis), faces
		/// along dir with gridNormal as up, and is parented here on this object's layer. For dir
		/// (1,0) on tile (3,1), it sits on the border shared with tile (2,1).
		/// </summary>
		private GameObject PlaceDecor(GameObject[] decorTemplates, Vector2Int pos, Vector2Int dir, Vector3 gridNormal)
		{
			Vector3 edgeOffset = Vector3.zero;
			Vector3 facing = Vector3.zero;
			edgeOffset[this._axes[0]] -= 0.5f * dir[0];
			edgeOffset[this._axes[1]] -= 0.5f * dir[1] * this._tileHeight;
			facing[this._axes[0]] = (float)dir[0];
			facing[this._axes[1]] = (float)dir[1];
			int templateIndex = UnityEngine.Random.Range(0, decorTemplates.Length);
			GameObject decor = UnityEngine.Object.Instantiate<GameObject>(decorTemplates[templateIndex]);
			decor.transform.SetParent(base.transform);
			decor.transform.position = edgeOffset + this.GridToWorld(pos);
			decor.transform.rotation = Quaternion.LookRotation(facing, gridNormal);
			decor.layer = base.gameObject.layer;
			decor.SetActive(true);
			return decor;
		}

		/// <summary>
		/// Decorates the neighbour of a just-removed tile in direction nbrIdx, skipping neighbours
		/// that are outside the grid or already gone. The decor goes into the neighbour's slot for
		/// nbrIdx, so it is destroyed when that neighbour is removed in turn.
		/// </summary>
		private void TryPlaceDecor(GameObject[] decorTemplates, Vector2Int pos, Vector3 gridNormal, int nbrIdx)
		{
			Vector2Int dir = Destructable._nbrDirs[nbrIdx];
			Vector2Int nbrPos = pos + dir;
			if (!this.IsInsideGrid(nbrPos))
			{
				return;
			}
			Destructable.Tile tile = this.GetTile(nbrPos);
			if (!this.IsTileIntact(tile))
			{
				return;
			}
			GameObject decor = this.PlaceDecor(decorTemplates, nbrPos, dir, gridNormal);
			switch (nbrIdx)
			{
			case 0:
				tile.Decor0 = decor;
				break;
			case 1:
				tile.Decor1 = decor;
				break;
			case 2:
				tile.Decor2 = decor;
				break;
			case 3:
				tile.Decor3 = decor;
				break;
			}
			this.SetTile(nbrPos, tile);
		}

		/// <summary>
		/// Bounds test used before reading neighbours, since GetTile itself does not check the
		/// range.
		/// </summary>
		private static bool IsInsideGrid(Vector2Int pos, Vector2Int gridSize)
		{
			return pos.x >= 0 && pos.x < gridSize.x && pos.y >= 0 && pos.y < gridSize.y;
		}

		private bool IsInsideGrid(Vector2Int pos)
		{
			return Destructable.IsInsideGrid(pos, this._gridSize);
		}

		private bool IsPosIntact(Vector2Int pos)
		{
			return this.IsTileIntact(this.GetTile(pos));
		}

		/// <summary>
		/// A tile counts as intact while it has a triangle list. Tiles that no triangle fell into
		/// and tiles already removed both have none.
		/// </summary>
		private bool IsTileIntact(Destructable.Tile t)
		{
			return t.Triangles != null;
		}

		/// <summary>
		/// Returns false at once if any tile is still intact. Otherwise it strips the mesh,
		/// renderer, collider, fader, setup and tag components, deactivates the object, and returns
		/// true so the caller skips decor and nav work.
		/// </summary>
		private bool CheckAndDisableSelf()
		{
			foreach (Destructable.Tile t in this._grid)
			{
				if (this.IsTileIntact(t))
				{
					return false;
				}
			}
			UnityEngine.Object.Destroy(base.GetComponent<MeshFilter>());
			UnityEngine.Object.Destroy(base.GetComponent<MeshRenderer>());
			UnityEngine.Object.Destroy(base.GetComponent<Collider>());
			UnityEngine.Object.Destroy(base.GetComponent<ObstructFader>());
			UnityEngine.Object.Destroy(base.GetComponent<TacObjectSetup>());
			UnityEngine.Object.Destroy(base.GetComponent<GameTagComponent>());
			base.enabled = false;
			base.gameObject.SetActive(false);
			return true;
		}

		/// <summary>
		/// Used on renderers registered through RegisterNearbyDecor when a tile they overlap is
		/// removed. The fader is hidden and disabled before both components are destroyed.
		/// </summary>
		private void DestroyRendererAndFader(Renderer rend)
		{
			ObstructFader fader = rend.GetComponent<ObstructFader>();
			if (fader)
			{
				fader.Show(false);
				fader.enabled = false;
				UnityEngine.Object.Destroy(fader);
			}
			rend.enabled = false;
			UnityEngine.Object.Destroy(rend);
		}

		/// <summary>
		/// Applies every doomed tile in one pass, returning at once if none are doomed. spawnFx and
		/// navUpdate are false when replaying saved state and true from the next-frame coroutine.
		/// </summary>
		private void RemoveDoomedTiles(bool spawnFx, bool navUpdate)
		{
			if (this._doomedTiles.Count == 0)
			{
				return;
			}
			// Counted up front; CanSupportNeighbours compares this total against a third of the
			// grid.
			this._numMissingTiles += this._doomedTiles.Count;
			// Reading MeshFilter.mesh gives this object its own mesh instance, so the edits below
			// leave the shared asset untouched.
			Mesh sharedMesh = base.GetComponent<MeshFilter>().mesh;
			for (int i = 0; i < sharedMesh.subMeshCount; i++)
			{
				int[] triangles = sharedMesh.GetTriangles(i);
				foreach (Vector2Int gridPos in this._doomedTiles)
				{
					List<int>[] tileTriangles = this.GetTile(gridPos).Triangles;
					// Stored entries are index-buffer positions per submesh. Zeroing a triangle's
					// three indices collapses it onto vertex 0, so it draws nothing, while the
					// buffer keeps its length and other tiles' stored positions stay valid.
					foreach (int firstIndex in tileTriangles[i])
					{
						triangles[firstIndex] = 0;
						triangles[firstIndex + 1] = 0;
						triangles[firstIndex + 2] = 0;
					}
				}
				sharedMesh.SetTriangles(triangles, i);
			}
			// The collider gets the edited mesh so collisions follow the holes. Convex is turned
			// off first, since a convex collider cannot have holes.
			MeshCollider meshCollider = base.GetComponent<MeshCollider>();
			meshCollider.convex = false;
			meshCollider.sharedMesh = sharedMesh;
			// Unit vector along the thickness axis, used as the effects' forward direction and the
			// decor's up.
			Vector3 impactDirection = Vector3.zero;
			impactDirection[this._axes[2]] = 1f;
			// Clearing Triangles marks the tile as removed. Its aim point, its four decor slots
			// and every still-alive nearby renderer are destroyed, then the copy is written back.
			foreach (Vector2Int doomedPos in this._doomedTiles)
			{
				Destructable.Tile tile = this.GetTile(doomedPos);
				tile.Triangles = null;
				tile.DamageReceiver.DestroyAimPoint();
				tile.DamageReceiver = null;
				UnityEngine.Object.Destroy(tile.Decor0);
				UnityEngine.Object.Destroy(tile.Decor1);
				UnityEngine.Object.Destroy(tile.Decor2);
				UnityEngine.Object.Destroy(tile.Decor3);
				if (tile.NearbyRends != null)
				{
					foreach (Renderer renderer in tile.NearbyRends)
					{
						if (renderer)
						{
							this.DestroyRendererAndFader(renderer);
						}
					}
					tile.NearbyRends = null;
				}
				this.SetTile(doomedPos, tile);
			}
			DestructableMaterialDef materialDef = this.MaterialDef;
			if (spawnFx && materialDef)
			{
				// Effects go on a random sample of the removed tiles. The count is n/16, raised to
				// at least 2 and capped at n, so 1 tile gives 1, 40 give 2 and 100 give 6.
				IList<Vector2Int> shuffledTiles = this._doomedTiles.ToList<Vector2Int>().Shuffle<Vector2Int>().ToList();
				int effectCount = Mathf.Min(Mathf.Max(shuffledTiles.Count / 16, 2), shuffledTiles.Count);
				Transform[] obj_xforms = new Transform[effectCount];
				for (int j = 0; j < effectCount; j++)
				{
					Vector2Int pos = shuffledTiles[j];
					GameObject effect = UnityEngine.Object.Instantiate<GameObject>(materialDef.Effects[UnityEngine.Random.Range(0, materialDef.Effects.Length)], base.transform);
					effect.transform.position = this.GridToWorld(pos);
					effect.transform.forward = impactDirection;
					effect.SetActive(true);
					Transform effectTransform = effect.transform;
					DebrisChunks.MakeChild(effectTransform);
					obj_xforms[j] = effectTransform;
				}
				DebrisChunks.RegisterTrash(obj_xforms, 1f, 5f);
				// The destruction event plays once per batch at the object's position, not once
				// per tile.
				if (materialDef.DestructionEvent != null)
				{
					TacImpactEventContext context = new TacImpactEventContext(base.gameObject, base.transform, base.transform.position);
					Base.Core.GameUtl.Game().GetComponent<EventusManager>().PlayEventDirect(materialDef.DestructionEvent, context);
				}
			}
			// Reported before the self-disable check, so it still runs when this batch removed the
			// last tile.
			this.OnStructureChange(this.GetBounds());
			if (this.CheckAndDisableSelf())
			{
				return;
			}
			// Slabs whose scaled mesh has square tiles use horizontal pieces on all four sides.
			// Otherwise, vertical pieces go on the neighbours along the first grid axis and
			// horizontal pieces on the neighbours along the second.
			if (materialDef)
			{
				bool squareTiles = Destructable.HasSquareTiles(this.GetFilterSize());
				GameObject[] horizontalWallEdgeDecorations = materialDef.HorizontalWallEdgeDecorations;
				GameObject[] verticalWallEdgeDecorations = materialDef.VerticalWallEdgeDecorations;
				if (squareTiles)
				{
					foreach (Vector2Int doomedPos in this._doomedTiles)
					{
						for (int nbrIdx = 0; nbrIdx < 4; nbrIdx++)
						{
							this.TryPlaceDecor(horizontalWallEdgeDecorations, doomedPos, impactDirection, nbrIdx);
						}
					}
				}
				else
				{
					foreach (Vector2Int doomedPos in this._doomedTiles)
					{
						for (int nbrIdx = 0; nbrIdx < 2; nbrIdx++)
						{
							this.TryPlaceDecor(verticalWallEdgeDecorations, doomedPos, impactDirection, nbrIdx);
						}
						for (int nbrIdx = 2; nbrIdx < 4; nbrIdx++)
						{
							this.TryPlaceDecor(horizontalWallEdgeDecorations, doomedPos, impactDirection, nbrIdx);
						}
					}
				}
			}
			else
			{
				Debug.LogWarning("Destructable: There is no material def supplied on " + this, this);
			}
			this._doomedTiles.Clear();
			// The nav update covers the whole grid's renderer bounds captured in Init.
			if (navUpdate)
			{
				Base.Core.GameUtl.LevelComponentOf<TacticalMap>(base.gameObject).GetComponent<TacticalMap>().RequestMapUpdate(new TacticalMap.MapUpdateRequest(new Bounds?(this._gridRendBounds), "Destructable " + base.name + " updating."));
			}
		}

		/// <summary>
		/// Waits one frame so every tile doomed in the meantime is removed in a single mesh
		/// rebuild. Clearing the flag afterwards lets the next DoomTile start a new batch.
		/// </summary>
		private IEnumerator BreakCRT()
		{
			yield return Base.Core.NextUpdate.NextFrame;
			this.RemoveDoomedTiles(true, true);
			this._spawnedBreakCRT = false;
			yield break;
		}

		/// <summary>
		/// Marks a tile for removal and records it in the serialized storage at once. Returns false
		/// only for a tile that is already removed or empty. A tile doomed but not yet removed
		/// still passes, and the HashSet keeps it once. The coroutine starts only for the first
		/// tile of a batch.
		/// </summary>
		private bool DoomTile(Vector2Int gridPos)
		{
			if (!this.IsPosIntact(gridPos))
			{
				return false;
			}
			this._gridStorage[gridPos.x + gridPos.y * this._gridSize.x] = Destructable.Storage.RemovedTile;
			this._doomedTiles.Add(gridPos);
			if (!this._spawnedBreakCRT)
			{
				this._spawnedBreakCRT = true;
				base.StartCoroutine(this.BreakCRT());
			}
			return true;
		}

		/// <summary>
		/// Delegate handed to each tile's damage receiver. The hit point is clamped into the grid
		/// bounds, and the single tile under it is doomed.
		/// </summary>
		private void DestroyHandler(Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit, bool chainedExplosion)
		{
			Vector3 pos = Destructable.ClampToBox(impactHit.Point, this._gridRendBounds.min, this._gridRendBounds.max);
			this.DoomTile(this.WorldToGrid(pos));
		}

		/// <summary>
		/// Gives triangle i's corners in grid space. Each corner is moved to world space, clamped
		/// inside the bounds and made relative to the min corner. The second grid axis is then
		/// divided by tileHeight so both grid axes floor straight to tile indices.
		/// </summary>
		private static void GetTriangle(float tileHeight, int[] axes, Transform rendTransform, int i, int[] tris, Vector3[] verts, Vector3 rendMin, Vector3 rendMax, out Vector3 A, out Vector3 B, out Vector3 C)
		{
			int indexA = tris[i];
			int indexB = tris[i + 1];
			int indexC = tris[i + 2];
			A = rendTransform.TransformPoint(verts[indexA]);
			B = rendTransform.TransformPoint(verts[indexB]);
			C = rendTransform.TransformPoint(verts[indexC]);
			A = Destructable.ClampToBox(A, rendMin, rendMax) - rendMin;
			B = Destructable.ClampToBox(B, rendMin, rendMax) - rendMin;
			C = Destructable.ClampToBox(C, rendMin, rendMax) - rendMin;
			A[axes[1]] /= tileHeight;
			B[axes[1]] /= tileHeight;
			C[axes[1]] /= tileHeight;
		}

		/// <summary>
		/// Grid range covering a world box, with each corner clamped to valid indices so callers'
		/// inclusive loops stay in range. A box wholly off one side still maps to the edge row or
		/// column.
		/// </summary>
		private void WorldToGridMinMax(Vector3 inMin, Vector3 inMax, out Vector2Int min, out Vector2Int max)
		{
			Vector2 minCorner = this.WorldToGrid(inMin);
			Vector2 maxCorner = this.WorldToGrid(inMax);
			min = Vector2Int.FloorToInt(minCorner);
			max = Vector2Int.FloorToInt(maxCorner);
			min.Clamp(Vector2Int.zero, this._gridSize - Vector2Int.one);
			max.Clamp(Vector2Int.zero, this._gridSize - Vector2Int.one);
		}

		private void WorldToGridBounds(Bounds bounds, out Vector2Int min, out Vector2Int max)
		{
			this.WorldToGridMinMax(bounds.min, bounds.max, out min, out max);
		}

		/// <summary>
		/// Links a decor renderer to every tile its test bounds overlap, once per tile, so removing
		/// any of those tiles destroys it. Needs the grid built by Init.
		/// </summary>
		public override void RegisterNearbyDecor(Renderer rend, Bounds testBounds)
		{
			if (this._grid == null)
			{
				Debug.LogError("Destructable: Should call Init() first: " + this, this);
				return;
			}
			Vector2Int min;
			Vector2Int max;
			this.WorldToGridBounds(testBounds, out min, out max);
			Vector2Int gridPos = Vector2Int.zero;
			for (gridPos.x = min.x; gridPos.x <= max.x; gridPos.x++)
			{
				for (gridPos.y = min.y; gridPos.y <= max.y; gridPos.y++)
				{
					Destructable.Tile tile = this.GetTile(gridPos);
					if (tile.NearbyRends == null)
					{
						tile.NearbyRends = new List<Renderer>();
					}
					if (!tile.NearbyRends.Contains(rend))
					{
						tile.NearbyRends.Add(rend);
					}
					this.SetTile(gridPos, tile);
				}
			}
		}

		/// <summary>
		/// A side is proper when it is within UnitEps of a multiple of 1 or of 0.6, and at least
		/// two proper sides are needed. brokenSide reports the largest improper side, or -1 if
		/// none. Size (3, 2.4, 0.2) has two proper sides and passes with brokenSide 2.
		/// </summary>
		public static bool IsProperGeometry(Vector3 sz, out int brokenSide)
		{
			brokenSide = -1;
			int properSides = 0;
			for (int i = 0; i < 3; i++)
			{
				float side = sz[i];
				float unitRemainder = Mathf.Repeat(side, 1f);
				float unitShortfall = 1f - unitRemainder;
				float tileRemainder = Mathf.Repeat(side, 0.6f);
				float tileShortfall = 0.6f - tileRemainder;
				if (unitRemainder < Destructable.UnitEps || unitShortfall < Destructable.UnitEps || tileRemainder < Destructable.UnitEps || tileShortfall < Destructable.UnitEps)
				{
					properSides++;
				}
				else if (brokenSide == -1 || side > sz[brokenSide])
				{
					brokenSide = i;
				}
			}
			return properSides > 1;
		}

		/// <summary>
		/// Dooms every tile row by row; the actual removal happens in the next frame's batch like
		/// any other damage.
		/// </summary>
		public void FullDestroy()
		{
			Vector2Int gridPos = Vector2Int.zero;
			gridPos.y = 0;
			while (gridPos.y < this._gridSize.y)
			{
				gridPos.x = 0;
				while (gridPos.x < this._gridSize.x)
				{
					this.DoomTile(gridPos);
					gridPos.x++;
				}
				gridPos.y++;
			}
		}

		/// <summary>
		/// When the serialized storage matches the grid length, each RemovedTile position is
		/// removed at once, without effects or a nav update. Missing or mismatched storage is
		/// replaced by a fresh array, all NoChanges by default, so saved removals are dropped on a
		/// size mismatch.
		/// </summary>
		private void ParseStorage()
		{
			bool restored = false;
			if (this._gridStorage != null)
			{
				if (this._gridStorage.Length == this._grid.Length)
				{
					Vector2Int gridPos = Vector2Int.zero;
					gridPos.y = 0;
					while (gridPos.y < this._gridSize.y)
					{
						gridPos.x = 0;
						while (gridPos.x < this._gridSize.x)
						{
							if (this._gridStorage[gridPos.x + gridPos.y * this._gridSize.x] == Destructable.Storage.RemovedTile)
							{
								this._doomedTiles.Add(gridPos);
							}
							gridPos.x++;
						}
						gridPos.y++;
					}
					this.RemoveDoomedTiles(false, false);
					restored = true;
				}
				else
				{
					Debug.LogWarning("Destructable: different size storage than it's grid", this);
				}
			}
			if (!restored)
			{
				this._gridStorage = new Destructable.Storage[this._grid.Length];
			}
		}

		/// <summary>
		/// Passes this object's renderer and the reason to the optional validation callback.
		/// </summary>
		private void ExtFail(Action<Renderer, string> onFail, string msg)
		{
			if (onFail != null)
			{
				onFail(base.GetComponent<Renderer>(), msg);
			}
		}

		/// <summary>
		/// Checks, in order, for a non-empty grid, a collider, a MeshCollider and proper geometry.
		/// The first failure logs, reports a short reason through onFail and returns false.
		/// </summary>
		private bool ValidateIntern(Vector3 rendSize, Vector2Int gridSz, float tileHeight, Action<Renderer, string> onFail = null)
		{
			if (gridSz.x == 0 || gridSz.y == 0)
			{
				Debug.LogWarning(string.Concat(new object[]
				{
					"Destructable: Destructible/Mesh cut with zero grid: ",
					this,
					" size: ",
					gridSz,
					" tileHeight: ",
					tileHeight,
					". Is this object scaled/rotated? Rotateva koi ima pari. Ti nemash pari da rotatevash."
				}), this);
				Debug.LogWarning("Destructable: " + rendSize.x);
				Debug.LogWarning("Destructable: " + rendSize.y);
				Debug.LogWarning("Destructable: " + rendSize.z);
				this.ExtFail(onFail, "Zero size grid");
				return false;
			}
			Collider collider = base.GetComponent<Collider>();
			if (!collider)
			{
				Debug.LogWarning("Destructable: Destructable has no collider:" + this + ". Is this component needed?", this);
				this.ExtFail(onFail, "No collider");
				return false;
			}
			if (!(collider as MeshCollider))
			{
				Debug.LogWarning("Destructable: Destructable has wrong collider type:" + this + ". We support only mesh colliders.", this);
				this.ExtFail(onFail, "Wrong collider type");
				return false;
			}
			base.GetComponent<MeshRenderer>();
			int brokenSide;
			if (!Destructable.IsProperGeometry(rendSize, out brokenSide))
			{
				Debug.LogWarning(string.Concat(new object[]
				{
					"Destructable: Destructible/Mesh cut with broken geometry: ",
					this,
					" broken side: ",
					brokenSide,
					" size: ",
					rendSize[brokenSide],
					". Is this object scaled/rotated?"
				}), this);
				this.ExtFail(onFail, "Broken geometry (scaled/rotated?)");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs Init's sizing and validation without building anything. A missing MeshRenderer
		/// fails early without calling onFail.
		/// </summary>
		public bool Validate(Action<Renderer, string> onFail = null)
		{
			MeshRenderer meshRenderer = base.GetComponent<MeshRenderer>();
			if (!meshRenderer)
			{
				Debug.LogError("Destructable: No mesh renderer on this destructable " + this, this);
				return false;
			}
			Bounds bounds = meshRenderer.bounds;
			bool squareTiles;
			float tileHeight;
			int[] axes;
			this.GetParams(bounds, out squareTiles, out tileHeight, out axes);
			// The 0.1 pad keeps a size just under a whole tile count from losing a row: a width of
			// 2.9999 gives floor(3.0999) = 3 tiles.
			Vector2Int gridSz = Destructable.WorldToGridVec(tileHeight, axes, bounds.size + Vector3.one * 0.1f);
			return this.ValidateIntern(bounds.size, gridSz, tileHeight, onFail);
		}

		/// <summary>
		/// axes holds the first grid axis, the second grid axis, then the thickness axis. Two
		/// whole-number sides give 1 x 1 tiles over x and z, with y as thickness. Otherwise tiles
		/// are 1 wide and 0.6 tall over y, spread across x when z is under 0.3 and across z when it
		/// is not.
		/// </summary>
		public void GetParams(Bounds rendBounds, out bool squareTiles, out float tileHeight, out int[] axes)
		{
			squareTiles = Destructable.HasSquareTiles(rendBounds.size);
			if (squareTiles)
			{
				axes = new int[]
				{
					0,
					2,
					1
				};
				tileHeight = 1f;
				return;
			}
			if (rendBounds.size.z < 0.3f)
			{
				axes = new int[]
				{
					0,
					1,
					2
				};
			}
			else
			{
				axes = new int[]
				{
					2,
					1,
					0
				};
			}
			tileHeight = 0.6f;
		}

		/// <summary>
		/// If validation fails, the collider and this component are disabled and nothing is built,
		/// so _grid stays null.
		/// </summary>
		public override void Init()
		{
			MeshRenderer meshRenderer = base.GetComponent<MeshRenderer>();
			if (!meshRenderer)
			{
				Debug.LogError("Destructable: No mesh renderer on this destructable " + this, this);
				return;
			}
			Bounds bounds = meshRenderer.bounds;
			bool squareTiles;
			float tileHeight;
			int[] axes;
			this.GetParams(bounds, out squareTiles, out tileHeight, out axes);
			Vector2Int gridSize = Destructable.WorldToGridVec(tileHeight, axes, bounds.size + Vector3.one * 0.1f);
			if (!this.ValidateIntern(bounds.size, gridSize, tileHeight, null))
			{
				Collider collider = base.GetComponent<Collider>();
				if (collider)
				{
					collider.enabled = false;
				}
				base.enabled = false;
				return;
			}
			// For a 3 x 2.4 x 0.2 wall, the axes are {0,1,2} with tileHeight 0.6. The grid is
			// floor(3.1) x floor(2.5 / 0.6) = 3 x 4, giving 12 tiles.
			this._grid = new Destructable.Tile[gridSize.x * gridSize.y];
			Mesh mesh = meshRenderer.GetComponent<MeshFilter>().sharedMesh;
			if (mesh)
			{
				int subMeshCount = mesh.subMeshCount;
				for (int i = 0; i < subMeshCount; i++)
				{
					int[] triangles = mesh.GetTriangles(i);
					int indexCount = triangles.Length;
					Vector3[] vertices = mesh.vertices;
					for (int j = 0; j < indexCount; j += 3)
					{
						Vector3 A;
						Vector3 B;
						Vector3 C;
						Destructable.GetTriangle(tileHeight, axes, meshRenderer.transform, j, triangles, vertices, bounds.min, bounds.max, out A, out B, out C);
						// Each corner moves 0.001 against the face normal, shifting faces that lie
						// exactly on a tile border to one side. The tile is then picked from the
						// centre of the triangle's box.
						Vector3 sideAB = A - B;
						Vector3 sideAC = A - C;
						Vector3 normal = Vector3.Cross(sideAB, sideAC).normalized;
						A -= normal * 0.001f;
						B -= normal * 0.001f;
						C -= normal * 0.001f;
						Vector3 triMin;
						triMin.x = Mathf.Min(A.x, Mathf.Min(B.x, C.x));
						triMin.y = Mathf.Min(A.y, Mathf.Min(B.y, C.y));
						triMin.z = Mathf.Min(A.z, Mathf.Min(B.z, C.z));
						Vector3 triMax;
						triMax.x = Mathf.Max(A.x, Mathf.Max(B.x, C.x));
						triMax.y = Mathf.Max(A.y, Mathf.Max(B.y, C.y));
						triMax.z = Mathf.Max(A.z, Mathf.Max(B.z, C.z));
						Vector3 triCentre = (triMin + triMax) / 2f;
						Vector2Int tilePos = Vector2Int.FloorToInt(new Vector2(triCentre[axes[0]], triCentre[axes[1]]));
						int tileIndex = tilePos.x + tilePos.y * gridSize.x;
						// Each tile's list array is created when its first triangle arrives, with
						// one list per submesh. Only tiles that receive a triangle become intact.
						List<int>[] tileTriangles = this._grid[tileIndex].Triangles;
						if (tileTriangles == null)
						{
							tileTriangles = new List<int>[mesh.subMeshCount];
							for (int k = 0; k < subMeshCount; k++)
							{
								tileTriangles[k] = new List<int>();
							}
						}
						// j is the position of the triangle's first index in submesh i's buffer,
						// which RemoveDoomedTiles zeroes along with the next two.
						tileTriangles[i].Add(j);
						this._grid[tileIndex].Triangles = tileTriangles;
					}
				}
			}
			// Each intact tile gets an empty child object at its centre as an aim point, wrapped
			// in a receiver that calls DestroyHandler. The local tileHeight and axes are used
			// because the fields are not set yet.
			for (int gridY = 0; gridY < gridSize.y; gridY++)
			{
				for (int gridX = 0; gridX < gridSize.x; gridX++)
				{
					int tileIndex = gridX + gridY * gridSize.x;
					if (this.IsTileIntact(this._grid[tileIndex]))
					{
						GameObject aimPoint = new GameObject();
						aimPoint.transform.parent = base.transform;
						Vector3 position = Destructable.GridToWorld(tileHeight, axes, bounds.min, bounds.size, new Vector2Int(gridX, gridY));
						aimPoint.transform.position = position;
						this._grid[tileIndex].DamageReceiver = new DestructableDamageReceiver(this, aimPoint.transform, new DestructableDamageReceiver.DestroyHandler(this.DestroyHandler));
					}
				}
			}
			base.GetComponent<MeshCollider>().cookingOptions = MeshColliderCookingOptions.None;
			// The fields are stored only now, and ParseStorage comes last because replaying
			// removals reads them.
			this._gridOrigin = bounds.min;
			this._gridRendBounds = bounds;
			this._axes = axes;
			this._tileHeight = tileHeight;
			this._gridSize = gridSize;
			this.ParseStorage();
		}

		public override void InitializeToSerializedState()
		{
		}

		public override void ApplyDamage(Vector3 origin, Vector3 direction, float force)
		{
			Debug.LogError("NOT IMPLEMENTED: apply damage dir", this);
		}

		/// <summary>
		/// A box around the sphere limits the scan, then tiles whose world centre passes a
		/// squared-distance test are doomed. With radius 1 at a wall tile's centre, neighbours 1.0
		/// and 0.6 away are hit, while diagonal ones at about 1.17 are not.
		/// </summary>
		public override void ApplyDamage(Vector3 origin, float radius, float force)
		{
			Vector3 halfExtent = radius * Vector3.one;
			Vector3 inMin = origin - halfExtent;
			Vector3 inMax = origin + halfExtent;
			Vector2Int gridMin;
			Vector2Int gridMax;
			this.WorldToGridMinMax(inMin, inMax, out gridMin, out gridMax);
			Vector2Int gridPos = Vector2Int.zero;
			float radiusSqr = radius * radius;
			for (gridPos.x = gridMin.x; gridPos.x <= gridMax.x; gridPos.x++)
			{
				for (gridPos.y = gridMin.y; gridPos.y <= gridMax.y; gridPos.y++)
				{
					float sqrMagnitude = (this.GridToWorld(gridPos) - origin).sqrMagnitude;
					if (sqrMagnitude <= radiusSqr)
					{
						this.DoomTile(gridPos);
					}
				}
			}
		}

		/// <summary>
		/// Collects receivers of intact tiles in the clamped grid range of the box; removed and
		/// empty tiles have none.
		/// </summary>
		public override IEnumerable<IDamageReceiver> GetDamageReceiversInBounds(Bounds bounds)
		{
			List<DestructableDamageReceiver> receivers = new List<DestructableDamageReceiver>();
			Vector2Int gridMin;
			Vector2Int gridMax;
			this.WorldToGridBounds(bounds, out gridMin, out gridMax);
			Vector2Int gridPos = Vector2Int.zero;
			for (gridPos.x = gridMin.x; gridPos.x <= gridMax.x; gridPos.x++)
			{
				for (gridPos.y = gridMin.y; gridPos.y <= gridMax.y; gridPos.y++)
				{
					Destructable.Tile tile = this.GetTile(gridPos);
					if (tile.DamageReceiver != null)
					{
						receivers.Add(tile.DamageReceiver);
					}
				}
			}
			return receivers;
		}

		private Vector3 GridToWorldVec(Vector2Int vec)
		{
			return Destructable.GridToWorldVec(this._tileHeight, this._axes, this._gridOrigin, this._gridRendBounds.size, vec);
		}

		private Vector3 GridToWorld(Vector2Int origin)
		{
			return Destructable.GridToWorld(this._tileHeight, this._axes, this._gridOrigin, this._gridRendBounds.size, origin);
		}

		private Vector2Int WorldToGrid(Vector3 origin)
		{
			return Destructable.WorldToGridVec(this._tileHeight, this._axes, origin - this._gridOrigin);
		}

		/// <summary>
		/// Scans every tile rather than a bounded range, keeping those whose centre lies within
		/// radius and that still have a receiver.
		/// </summary>
		public override IEnumerable<IDamageReceiver> GetDamageReceiversInSphere(Vector3 origin, float radius)
		{
			Vector2Int gridPos = Vector2Int.zero;
			List<DestructableDamageReceiver> receivers = new List<DestructableDamageReceiver>();
			float radiusSqr = radius * radius;
			gridPos.y = 0;
			while (gridPos.y < this._gridSize.y)
			{
				gridPos.x = 0;
				while (gridPos.x < this._gridSize.x)
				{
					float sqrMagnitude = (this.GridToWorld(gridPos) - origin).sqrMagnitude;
					if (sqrMagnitude <= radiusSqr)
					{
						Destructable.Tile tile = this.GetTile(gridPos);
						if (tile.DamageReceiver != null)
						{
							receivers.Add(tile.DamageReceiver);
						}
					}
					gridPos.x++;
				}
				gridPos.y++;
			}
			return receivers;
		}

		/// <summary>
		/// The clamped point picks the tile, and the result is null when that tile is removed or
		/// empty.
		/// </summary>
		public override IDamageReceiver GetDamageReceiverForHit(Vector3 origin, Vector3 direction)
		{
			origin = Destructable.ClampToBox(origin, this._gridRendBounds.min, this._gridRendBounds.max);
			Vector2Int gridPos = this.WorldToGrid(origin);
			return this._grid[gridPos.x + gridPos.y * this._gridSize.x].DamageReceiver;
		}

		public override Bounds GetBounds()
		{
			return base.GetComponent<MeshRenderer>().bounds;
		}

		/// <summary>
		/// Holds while no more than a third of the tiles, by integer division, are gone; a 12-tile
		/// grid stays supportive with up to 4 missing. Returns false before Init builds the grid.
		/// </summary>
		public override bool CanSupportNeighbours()
		{
			return this._grid != null && this._numMissingTiles <= this._grid.Length / 3;
		}

		/// <summary>
		/// When set, takes precedence over the TacObjectDef's material.
		/// </summary>
		public DestructableMaterialDef OverrideMaterialDef;

		/// <summary>
		/// Layout from GetParams: first grid axis, second grid axis, then thickness axis. It stays
		/// the identity order until Init sets it.
		/// </summary>
		private int[] _axes = new int[]
		{
			0,
			1,
			2
		};

		/// <summary>
		/// True while a removal coroutine is pending, so DoomTile starts only one per batch.
		/// </summary>
		private bool _spawnedBreakCRT;

		private Destructable.Tile[] _grid;

		/// <summary>
		/// Per-tile removal record, kept in step with _grid by DoomTile and replayed by
		/// ParseStorage.
		/// </summary>
		[SerializeMember]
		private Destructable.Storage[] _gridStorage;

		/// <summary>
		/// Tiles waiting for the next removal pass; it is a set so that repeated hits on one tile
		/// count once.
		/// </summary>
		private HashSet<Vector2Int> _doomedTiles = new HashSet<Vector2Int>();

		private Vector2Int _gridSize;

		private Vector3 _gridOrigin;

		private Bounds _gridRendBounds;

		/// <summary>
		/// World length of one tile along the second grid axis: 1 for square tiles, 0.6 otherwise.
		/// </summary>
		private float _tileHeight;

		/// <summary>
		/// Tiles removed so far, including those replayed from storage.
		/// </summary>
		private int _numMissingTiles;

		/// <summary>
		/// Tolerance for the whole-number and 0.6-multiple side checks.
		/// </summary>
		private const float UnitEps = 0.001f;

		/// <summary>
		/// The first two entries step along the first grid axis and the last two along the second.
		/// The index matches the Decor0 to Decor3 slots.
		/// </summary>
		private static readonly Vector2Int[] _nbrDirs = new Vector2Int[]
		{
			new Vector2Int(1, 0),
			new Vector2Int(-1, 0),
			new Vector2Int(0, 1),
			new Vector2Int(0, -1)
		};

		/// <summary>
		/// NoChanges is the default value, so a new array marks every tile as untouched.
		/// </summary>
		private enum Storage
		{
			NoChanges,
			RemovedTile
		}

		/// <summary>
		/// Held in _grid by value; Init writes fields in place, and other code writes through
		/// SetTile.
		/// </summary>
		private struct Tile
		{
			public DestructableDamageReceiver DamageReceiver;

			/// <summary>
			/// Per-submesh lists of index-buffer positions; null means removed or never filled.
			/// </summary>
			public List<int>[] Triangles;

			/// <summary>
			/// Decor placed on this tile's edges after a neighbour was removed, with one slot per
			/// direction in _nbrDirs.
			/// </summary>
			public GameObject Decor0;

			public GameObject Decor1;

			public GameObject Decor2;

			public GameObject Decor3;

			/// <summary>
			/// Renderers registered via RegisterNearbyDecor, destroyed when this tile is removed.
			/// </summary>
			public List<Renderer> NearbyRends;
		}
	}
}
