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
	/// <summary>
	/// A breakable mesh cut into a 2D grid of tiles on the plane picked by GetParams. Each intact
	/// tile owns its triangle index lists and a damage receiver. Removed tiles are kept in
	/// _gridStorage so they can be restored on load.
	/// </summary>
	[SerializeType(InheritCustomCreateFrom = typeof(DestructableBase))]
	public class Destructable : DestructableBase
	{
		private DestructableMaterialDef MaterialDef
		{
			get
			{
				// The per-object override wins. Otherwise the material comes from TacObjectDef,
				// and null means no debris effects, sounds or edge decor.
				DestructableMaterialDef destructableMaterialDef = this.OverrideMaterialDef;
				if (object.ReferenceEquals(destructableMaterialDef, null))
				{
					TacObjectDef tacObjectDef = this.TacObjectDef;
					if (object.ReferenceEquals(tacObjectDef, null))
					{
						return null;
					}
					destructableMaterialDef = tacObjectDef.DestructableMaterial;
				}
				return destructableMaterialDef;
			}
		}

		private Vector3 GetFilterSize()
		{
			MeshFilter component = base.GetComponent<MeshFilter>();
			// World-space size of the unrotated mesh bounds, scaled by lossyScale.
			return Vector3.Scale(base.transform.lossyScale, component.sharedMesh.bounds.size);
		}

		private static bool IsUnit(float side)
		{
			// True when side is within 0.001 of a whole number, on either side. For example,
			// 2.9995 and 3.0004 both count as unit.
			float num = Mathf.Repeat(side, 1f);
			return num < 0.001f || 1f - num < 0.001f;
		}

		private static bool HasSquareTiles(Vector3 sz)
		{
			int num = 0;
			for (int i = 0; i < 3; i++)
			{
				if (Destructable.IsUnit(sz[i]))
				{
					num++;
				}
			}
			// Square tiles need exactly two whole-meter sides. A 3 x 0.2 x 4 floor qualifies,
			// while a 3 x 4 x 5 block does not.
			return num == 2;
		}

		private static Vector2Int WorldToGridVec(float tileHeight, int[] axes, Vector3 vec)
		{
			// Only the second axis is divided by tileHeight; the first axis always uses 1-unit
			// tiles. For example, with tileHeight 0.6, (2.5, 1.3) becomes tile (2, 2).
			return Vector2Int.FloorToInt(new Vector2(vec[axes[0]], vec[axes[1]] / tileHeight));
		}

		private static Vector3 GridToWorldVec(float tileHeight, int[] axes, Vector3 gridMin, Vector3 gridSize, Vector2Int vec)
		{
			float num = (float)vec[0];
			float num2 = (float)vec[1] * tileHeight;
			Vector3 zero = Vector3.zero;
			zero[axes[0]] = num;
			zero[axes[1]] = num2;
			zero[axes[2]] = 0f;
			return zero;
		}

		private static Vector3 GridToWorld(float tileHeight, int[] axes, Vector3 gridMin, Vector3 gridSize, Vector2Int pos)
		{
			float num = (float)pos[0];
			float num2 = (float)pos[1] * tileHeight;
			Vector3 zero = Vector3.zero;
			zero[axes[0]] = num + gridMin[axes[0]] + 0.5f;
			// Returns the tile centre: half a tile along each grid axis, and the middle of the
			// depth axis. The result is in world space only because gridMin is the world-space
			// bounds minimum.
			zero[axes[1]] = num2 + gridMin[axes[1]] + 0.5f * tileHeight;
			zero[axes[2]] = 0f + gridMin[axes[2]] + gridSize[axes[2]] / 2f;
			return zero;
		}

		public static Vector3 ClampToBox(Vector3 v, Vector3 min, Vector3 max)
		{
			// The 0.002 inset keeps points on the max face from flooring to index gridSize, which
			// would fall outside the grid.
			return new Vector3(Mathf.Clamp(v.x, min.x + 0.002f, max.x - 0.002f), Mathf.Clamp(v.y, min.y + 0.002f, max.y - 0.002f), Mathf.Clamp(v.z, min.z + 0.002f, max.z - 0.002f));
		}

		private Destructable.Tile GetTile(Vector2Int gridPos)
		{
			// Row-major layout, with x varying fastest. There is no bounds check, so callers must
			// pass in-grid positions.
			return this._grid[gridPos.x + gridPos.y * this._gridSize.x];
		}

		private void SetTile(Vector2Int gridPos, Destructable.Tile tile)
		{
			this._grid[gridPos.x + gridPos.y * this._gridSize.x] = tile;
		}

		private GameObject PlaceDecor(GameObject[] decorTemplates, Vector2Int pos, Vector2Int dir, Vector3 gridNormal)
		{
			Vector3 zero = Vector3.zero;
			Vector3 zero2 = Vector3.zero;
			// Moves the decor half a tile back from the neighbour's centre toward the removed
			// tile, so it sits on the shared edge.
			zero[this._axes[0]] -= 0.5f * (float)dir[0];
			zero[this._axes[1]] -= 0.5f * (float)dir[1] * this._tileHeight;
			zero2[this._axes[0]] = (float)dir[0];
			zero2[this._axes[1]] = (float)dir[1];
			int num = UnityEngine.Random.Range(0, decorTemplates.Length);
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(decorTemplates[num]);
			gameObject.transform.SetParent(base.transform);
			gameObject.transform.position = zero + this.GridToWorld(pos);
			// The decor faces away from the hole, with the grid normal as up.
			gameObject.transform.rotation = Quaternion.LookRotation(zero2, gridNormal);
			gameObject.layer = base.gameObject.layer;
			gameObject.SetActive(true);
			return gameObject;
		}

		private void TryPlaceDecor(GameObject[] decorTemplates, Vector2Int pos, Vector3 gridNormal, int nbrIdx)
		{
			Vector2Int vector2Int = Destructable._nbrDirs[nbrIdx];
			Vector2Int vector2Int2 = pos + vector2Int;
			if (!this.IsInsideGrid(vector2Int2))
			{
				return;
			}
			Destructable.Tile tile = this.GetTile(vector2Int2);
			// Decor is only attached to surviving neighbours. The slot index equals nbrIdx, so
			// each edge of a tile holds at most one decor, which is destroyed with that tile.
			if (!this.IsTileIntact(tile))
			{
				return;
			}
			GameObject gameObject = this.PlaceDecor(decorTemplates, vector2Int2, vector2Int, gridNormal);
			switch (nbrIdx)
			{
			case 0:
				tile.Decor0 = gameObject;
				break;
			case 1:
				tile.Decor1 = gameObject;
				break;
			case 2:
				tile.Decor2 = gameObject;
				break;
			case 3:
				tile.Decor3 = gameObject;
				break;
			}
			// Tile is a struct, so the edited copy must be written back.
			this.SetTile(vector2Int2, tile);
		}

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

		private bool IsTileIntact(Destructable.Tile t)
		{
			// Triangles being null is the single marker for a removed or empty tile.
			return t.Triangles != null;
		}

		private bool CheckAndDisableSelf()
		{
			// The object stays alive while any tile is intact. Once none are, its components are
			// torn down and the object is deactivated.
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

		private void DestroyRendererAndFader(Renderer rend)
		{
			ObstructFader component = rend.GetComponent<ObstructFader>();
			if (component)
			{
				component.Show(false);
				component.enabled = false;
				UnityEngine.Object.Destroy(component);
			}
			rend.enabled = false;
			UnityEngine.Object.Destroy(rend);
		}

		private void RemoveDoomedTiles(bool spawnFx, bool navUpdate)
		{
			// Called every frame by BreakCRT and on load; an empty set must be a no-op so it
			// spends no effort and plays no effects.
			if (this._doomedTiles.Count == 0)
			{
				return;
			}
			// This count drives CanSupportNeighbours.
			this._numMissingTiles += this._doomedTiles.Count;
			// .mesh gives this renderer its own mesh instance, so editing triangles does not alter
			// the shared asset.
			Mesh sharedMesh = base.GetComponent<MeshFilter>().mesh;
			for (int i = 0; i < sharedMesh.subMeshCount; i++)
			{
				int[] triangles = sharedMesh.GetTriangles(i);
				foreach (Vector2Int gridPos in this._doomedTiles)
				{
					List<int>[] triangles2 = this.GetTile(gridPos).Triangles;
					foreach (int num in triangles2[i])
					{
						// Setting all three indices to 0 collapses the triangle into a point. This
						// keeps indices stable, so the offsets stored in other tiles stay valid.
						triangles[num] = 0;
						triangles[num + 1] = 0;
						triangles[num + 2] = 0;
					}
				}
				sharedMesh.SetTriangles(triangles, i);
			}
			MeshCollider component = base.GetComponent<MeshCollider>();
			// The collider must be non-convex to match the holed mesh. Reassigning sharedMesh
			// makes it re-read the edited mesh.
			component.convex = false;
			component.sharedMesh = sharedMesh;
			Vector3 impactDirection = Vector3.zero;
			impactDirection[this._axes[2]] = 1f;
			foreach (Vector2Int gridPos2 in this._doomedTiles)
			{
				Destructable.Tile tile = this.GetTile(gridPos2);
				// Clearing Triangles marks the tile removed, and it is also the guard that stops
				// DoomTile from removing a tile twice.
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
				this.SetTile(gridPos2, tile);
			}
			DestructableMaterialDef materialDef = this.MaterialDef;
			if (spawnFx && materialDef)
			{
				IList<Vector2Int> list = this._doomedTiles.ToList<Vector2Int>().Shuffle<Vector2Int>().ToList();
				// The number of debris effects is one per 16 tiles, but at least 2 and never more
				// than the tile count. For example, 40 tiles give 2, 64 give 4, and 1 gives 1.
				int num2 = Mathf.Min(Mathf.Max(list.Count / 16, 2), list.Count);
				Transform[] obj_xforms = new Transform[num2];
				for (int j = 0; j < num2; j++)
				{
					Vector2Int pos = list[j];
					GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(materialDef.Effects[UnityEngine.Random.Range(0, materialDef.Effects.Length)], base.transform);
					gameObject.transform.position = this.GridToWorld(pos);
					gameObject.transform.forward = impactDirection;
					gameObject.SetActive(true);
					Transform transform = gameObject.transform;
					DebrisChunks.MakeChild(transform);
					obj_xforms[j] = transform;
				}
				DebrisChunks.RegisterTrash(obj_xforms, 1f, 5f);
				if (materialDef.DestructionEvent != null)
				{
					TacImpactEventContext tacImpactEventContext = new TacImpactEventContext(base.gameObject, base.transform, base.transform.position);
					Base.Core.GameUtl.Game().GetComponent<EventusManager>().PlayEventDirect(materialDef.DestructionEvent, tacImpactEventContext);
				}
			}
			this.OnStructureChange(this.GetBounds());
			// Once the whole object is gone there are no neighbours left to decorate. Note this
			// also returns before _doomedTiles is cleared and before the nav update.
			if (this.CheckAndDisableSelf())
			{
				return;
			}
			if (materialDef)
			{
				// Floors put the same decor on all four edges. Walls use vertical pieces on the
				// left/right edges (neighbours 0 and 1) and horizontal pieces on the up/down
				// edges.
				bool flag = Destructable.HasSquareTiles(this.GetFilterSize());
				GameObject[] horizontalWallEdgeDecorations = materialDef.HorizontalWallEdgeDecorations;
				GameObject[] verticalWallEdgeDecorations = materialDef.VerticalWallEdgeDecorations;
				if (flag)
				{
					foreach (Vector2Int pos2 in this._doomedTiles)
					{
						for (int k = 0; k < 4; k++)
						{
							this.TryPlaceDecor(horizontalWallEdgeDecorations, pos2, impactDirection, k);
						}
					}
				}
				else
				{
					foreach (Vector2Int pos3 in this._doomedTiles)
					{
						for (int l = 0; l < 2; l++)
						{
							this.TryPlaceDecor(verticalWallEdgeDecorations, pos3, impactDirection, l);
						}
						for (int m = 2; m < 4; m++)
						{
							this.TryPlaceDecor(horizontalWallEdgeDecorations, pos3, impactDirection, m);
						}
					}
				}
			}
			else
			{
				Debug.LogWarning("Destructable: There is no material def supplied on " + this, this);
			}
			this._doomedTiles.Clear();
			if (navUpdate)
			{
				// The whole mesh bounds are requested for a nav update, not just the removed
				// tiles.
				Base.Core.GameUtl.LevelComponentOf<TacticalMap>(base.gameObject).GetComponent<TacticalMap>().RequestMapUpdate(new TacticalMap.MapUpdateRequest(new Bounds?(this._gridRendBounds), "Destructable " + base.name + " updating."));
			}
		}

		private IEnumerator BreakCRT()
		{
			// Waiting one frame batches every hit from the same frame into one mesh rebuild, one
			// effects burst and one nav update.
			yield return Base.Core.NextUpdate.NextFrame;
			this.RemoveDoomedTiles(true, true);
			// Cleared only after the removal, so hits that arrive during the wait join the batch
			// instead of starting a second coroutine.
			this._spawnedBreakCRT = false;
			yield break;
		}

		private bool DoomTile(Vector2Int gridPos)
		{
			if (!this.IsPosIntact(gridPos))
			{
				return false;
			}
			// Removal is recorded for saving right away, before the mesh is changed a frame later.
			this._gridStorage[gridPos.x + gridPos.y * this._gridSize.x] = Destructable.Storage.RemovedTile;
			this._doomedTiles.Add(gridPos);
			if (!this._spawnedBreakCRT)
			{
				this._spawnedBreakCRT = true;
				base.StartCoroutine(this.BreakCRT());
			}
			return true;
		}

		private void DestroyHandler(Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit, bool chainedExplosion)
		{
			// Hit points on or slightly outside the surface are pulled inside so they map to a
			// valid tile.
			Vector3 pos = Destructable.ClampToBox(impactHit.Point, this._gridRendBounds.min, this._gridRendBounds.max);
			Vector2Int gridPos = this.WorldToGrid(pos);
			this.DoomTile(gridPos);
		}

		private static void GetTriangle(float tileHeight, int[] axes, Transform rendTransform, int i, int[] tris, Vector3[] verts, Vector3 rendMin, Vector3 rendMax, out Vector3 A, out Vector3 B, out Vector3 C)
		{
			int num = tris[i];
			int num2 = tris[i + 1];
			int num3 = tris[i + 2];
			A = rendTransform.TransformPoint(verts[num]);
			B = rendTransform.TransformPoint(verts[num2]);
			C = rendTransform.TransformPoint(verts[num3]);
			// Vertices become grid-local coordinates, with the second axis in tile units. Clamping
			// keeps vertices on the max face inside the last tile.
			A = Destructable.ClampToBox(A, rendMin, rendMax) - rendMin;
			B = Destructable.ClampToBox(B, rendMin, rendMax) - rendMin;
			C = Destructable.ClampToBox(C, rendMin, rendMax) - rendMin;
			A[axes[1]] /= tileHeight;
			B[axes[1]] /= tileHeight;
			C[axes[1]] /= tileHeight;
		}

		private void WorldToGridMinMax(Vector3 inMin, Vector3 inMax, out Vector2Int min, out Vector2Int max)
		{
			Vector2 a = this.WorldToGrid(inMin);
			Vector2 b = this.WorldToGrid(inMax);
			min = Vector2Int.FloorToInt(a);
			max = Vector2Int.FloorToInt(b);
			// Both corners are clamped, so a query box partly outside still yields valid in-grid
			// ranges.
			min.Clamp(Vector2Int.zero, this._gridSize - Vector2Int.one);
			max.Clamp(Vector2Int.zero, this._gridSize - Vector2Int.one);
		}

		private void WorldToGridBounds(Bounds b, out Vector2Int min, out Vector2Int max)
		{
			this.WorldToGridMinMax(b.min, b.max, out min, out max);
		}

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
						// The renderer is destroyed together with this tile. Duplicates are
						// skipped so each renderer is listed only once.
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

		public static bool IsProperGeometry(Vector3 sz, out int brokenSide)
		{
			brokenSide = -1;
			int num = 0;
			for (int i = 0; i < 3; i++)
			{
				float num2 = sz[i];
				float num3 = Mathf.Repeat(num2, 1f);
				float num4 = 1f - num3;
				float num5 = Mathf.Repeat(num2, 0.6f);
				float num6 = 0.6f - num5;
				// A side counts as proper if it is a multiple of 1 or of 0.6, within 0.001. At
				// least two proper sides are required. brokenSide is set to the largest improper
				// side, or stays -1.
				if (num3 < 0.001f || num4 < 0.001f || num5 < 0.001f || num6 < 0.001f)
				{
					num++;
				}
				else if (brokenSide == -1 || num2 > sz[brokenSide])
				{
					brokenSide = i;
				}
			}
			return num > 1;
		}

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

		private void ParseStorage()
		{
			bool flag = false;
			// Saved removals are replayed without effects or a nav update. A saved array whose
			// size differs from the grid is thrown away and replaced with an empty one.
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
					flag = true;
				}
				else
				{
					Debug.LogWarning("Destructable: different size storage than it's grid", this);
				}
			}
			if (!flag)
			{
				this._gridStorage = new Destructable.Storage[this._grid.Length];
			}
		}

		private void ExtFail(Action<Renderer, string> a, string msg)
		{
			if (a != null)
			{
				a(base.GetComponent<Renderer>(), msg);
			}
		}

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
			Collider component = base.GetComponent<Collider>();
			if (!component)
			{
				Debug.LogWarning("Destructable: Destructable has no collider:" + this + ". Is this component needed?", this);
				this.ExtFail(onFail, "No collider");
				return false;
			}
			if (!(component as MeshCollider))
			{
				Debug.LogWarning("Destructable: Destructable has wrong collider type:" + this + ". We support only mesh colliders.", this);
				this.ExtFail(onFail, "Wrong collider type");
				return false;
			}
			base.GetComponent<MeshRenderer>();
			int num;
			if (!Destructable.IsProperGeometry(rendSize, out num))
			{
				Debug.LogWarning(string.Concat(new object[]
				{
					"Destructable: Destructible/Mesh cut with broken geometry: ",
					this,
					" broken side: ",
					num,
					" size: ",
					rendSize[num],
					". Is this object scaled/rotated?"
				}), this);
				this.ExtFail(onFail, "Broken geometry (scaled/rotated?)");
				return false;
			}
			return true;
		}

		public bool Validate(Action<Renderer, string> onFail = null)
		{
			MeshRenderer component = base.GetComponent<MeshRenderer>();
			if (!component)
			{
				Debug.LogError("Destructable: No mesh renderer on this destructable " + this, this);
				return false;
			}
			Bounds bounds = component.bounds;
			bool squareTiles;
			float num;
			int[] array;
			this.GetParams(bounds, out squareTiles, out num, out array);
			// The 0.1 pad absorbs float shortfall. For example, a 3.0 m side measured as 2.9999
			// still gives 3 tiles.
			Vector2Int gridSz = Destructable.WorldToGridVec(num, array, bounds.size + Vector3.one * 0.1f);
			return this.ValidateIntern(bounds.size, gridSz, num, onFail);
		}

		public void GetParams(Bounds rendBounds, out bool squareTiles, out float tileHeight, out int[] axes)
		{
			squareTiles = Destructable.HasSquareTiles(rendBounds.size);
			if (squareTiles)
			{
				// Floors use X and Z as the grid axes and Y as the depth axis.
				axes = new int[]
				{
					0,
					2,
					1
				};
				tileHeight = 1f;
				return;
			}
			// Walls thinner than 0.3 along z lie in the XY plane; otherwise they lie in the ZY
			// plane. Wall tiles are 1 unit wide and 0.6 high.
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

		public override void Init()
		{
			MeshRenderer component = base.GetComponent<MeshRenderer>();
			if (!component)
			{
				Debug.LogError("Destructable: No mesh renderer on this destructable " + this, this);
				return;
			}
			Bounds bounds = component.bounds;
			bool squareTiles;
			float num;
			int[] array;
			this.GetParams(bounds, out squareTiles, out num, out array);
			Vector2Int vector2Int = Destructable.WorldToGridVec(num, array, bounds.size + Vector3.one * 0.1f);
			if (!this.ValidateIntern(bounds.size, vector2Int, num, null))
			{
				Collider component2 = base.GetComponent<Collider>();
				if (component2)
				{
					component2.enabled = false;
				}
				base.enabled = false;
				return;
			}
			this._grid = new Destructable.Tile[vector2Int.x * vector2Int.y];
			Mesh mesh = component.GetComponent<MeshFilter>().sharedMesh;
			if (mesh)
			{
				int subMeshCount = mesh.subMeshCount;
				for (int i = 0; i < subMeshCount; i++)
				{
					int[] triangles = mesh.GetTriangles(i);
					int num2 = triangles.Length;
					Vector3[] vertices = mesh.vertices;
					for (int j = 0; j < num2; j += 3)
					{
						Vector3 A;
						Vector3 B;
						Vector3 C;
						Destructable.GetTriangle(num, array, component.transform, j, triangles, vertices, bounds.min, bounds.max, out A, out B, out C);
						Vector3 a = A - B;
						Vector3 b = A - C;
						// Each triangle is nudged 0.001 inward along its normal, away from the
						// faces. This keeps boundary triangles from flooring into a tile index one
						// past the edge.
						Vector3 normalized = Vector3.Cross(a, b).normalized;
						A -= normalized * 0.001f;
						B -= normalized * 0.001f;
						C -= normalized * 0.001f;
						Vector3 vector;
						vector.x = Mathf.Min(A.x, Mathf.Min(B.x, C.x));
						vector.y = Mathf.Min(A.y, Mathf.Min(B.y, C.y));
						vector.z = Mathf.Min(A.z, Mathf.Min(B.z, C.z));
						Vector3 vector2;
						vector2.x = Mathf.Max(A.x, Mathf.Max(B.x, C.x));
						vector2.y = Mathf.Max(A.y, Mathf.Max(B.y, C.y));
						vector2.z = Mathf.Max(A.z, Mathf.Max(B.z, C.z));
						Vector3 a2 = (vector + vector2) / 2f;
						// Each triangle is assigned to the tile that holds the centre of its
						// bounding box. Only starting index offsets are stored, and they are later
						// used to zero that triangle.
						Vector2Int vector2Int2 = Vector2Int.FloorToInt(new Vector2(a2[array[0]], a2[array[1]]));
						int num3 = vector2Int2.x + vector2Int2.y * vector2Int.x;
						List<int>[] array2 = this._grid[num3].Triangles;
						if (array2 == null)
						{
							array2 = new List<int>[mesh.subMeshCount];
							for (int k = 0; k < subMeshCount; k++)
							{
								array2[k] = new List<int>();
							}
						}
						array2[i].Add(j);
						this._grid[num3].Triangles = array2;
					}
				}
			}
			for (int l = 0; l < vector2Int.y; l++)
			{
				for (int m = 0; m < vector2Int.x; m++)
				{
					int num4 = m + l * vector2Int.x;
					if (this.IsTileIntact(this._grid[num4]))
					{
						GameObject gameObject = new GameObject();
						gameObject.transform.parent = base.transform;
						Vector3 position = Destructable.GridToWorld(num, array, bounds.min, bounds.size, new Vector2Int(m, l));
						gameObject.transform.position = position;
						// Only tiles that received geometry get an aim-point object and a damage
						// receiver.
						this._grid[num4].DamageReceiver = new DestructableDamageReceiver(this, gameObject.transform, new DestructableDamageReceiver.DestroyHandler(this.DestroyHandler));
					}
				}
			}
			// Turning off cooking speeds up the frequent collider reassignments done by
			// RemoveDoomedTiles.
			base.GetComponent<MeshCollider>().cookingOptions = MeshColliderCookingOptions.None;
			this._gridOrigin = bounds.min;
			this._gridRendBounds = bounds;
			this._axes = array;
			this._tileHeight = num;
			this._gridSize = vector2Int;
			// Storage is parsed last because removal needs the grid, axes and size fields set
			// above.
			this.ParseStorage();
		}

		public override void InitializeToSerializedState()
		{
		}

		public override void ApplyDamage(Vector3 origin, Vector3 direction, float force)
		{
			Debug.LogError("NOT IMPLEMENTED: apply damage dir", this);
		}

		public override void ApplyDamage(Vector3 origin, float radius, float force)
		{
			Vector3 b = radius * Vector3.one;
			Vector3 inMin = origin - b;
			Vector3 inMax = origin + b;
			Vector2Int gridMin;
			Vector2Int gridMax;
			this.WorldToGridMinMax(inMin, inMax, out gridMin, out gridMax);
			Vector2Int gridPos = Vector2Int.zero;
			float num = radius * radius;
			for (gridPos.x = gridMin.x; gridPos.x <= gridMax.x; gridPos.x++)
			{
				for (gridPos.y = gridMin.y; gridPos.y <= gridMax.y; gridPos.y++)
				{
					float sqrMagnitude = (this.GridToWorld(gridPos) - origin).sqrMagnitude;
					// This is a distance test from tile centre to origin inside the clamped box,
					// so it approximates a sphere.
					if (sqrMagnitude <= num)
					{
						this.DoomTile(gridPos);
					}
				}
			}
		}

		public override IEnumerable<IDamageReceiver> GetDamageReceiversInBounds(Bounds bounds)
		{
			List<DestructableDamageReceiver> list = new List<DestructableDamageReceiver>();
			Vector2Int vector2Int;
			Vector2Int vector2Int2;
			this.WorldToGridBounds(bounds, out vector2Int, out vector2Int2);
			Vector2Int gridPos = Vector2Int.zero;
			for (gridPos.x = vector2Int.x; gridPos.x <= vector2Int2.x; gridPos.x++)
			{
				for (gridPos.y = vector2Int.y; gridPos.y <= vector2Int2.y; gridPos.y++)
				{
					Destructable.Tile tile = this.GetTile(gridPos);
					if (tile.DamageReceiver != null)
					{
						list.Add(tile.DamageReceiver);
					}
				}
			}
			return list;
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
			Vector3 vector = origin - this._gridOrigin;
			return Destructable.WorldToGridVec(this._tileHeight, this._axes, vector);
		}

		public override IEnumerable<IDamageReceiver> GetDamageReceiversInSphere(Vector3 origin, float radius)
		{
			Vector2Int gridPos = Vector2Int.zero;
			List<DestructableDamageReceiver> list = new List<DestructableDamageReceiver>();
			float num = radius * radius;
			gridPos.y = 0;
			while (gridPos.y < this._gridSize.y)
			{
				gridPos.x = 0;
				while (gridPos.x < this._gridSize.x)
				{
					float sqrMagnitude = (this.GridToWorld(gridPos) - origin).sqrMagnitude;
					if (sqrMagnitude <= num)
					{
						Destructable.Tile tile = this.GetTile(gridPos);
						if (tile.DamageReceiver != null)
						{
							list.Add(tile.DamageReceiver);
						}
					}
					gridPos.x++;
				}
				gridPos.y++;
			}
			return list;
		}

		public override IDamageReceiver GetDamageReceiverForHit(Vector3 origin, Vector3 direction)
		{
			origin = Destructable.ClampToBox(origin, this._gridRendBounds.min, this._gridRendBounds.max);
			Vector2Int vector2Int = this.WorldToGrid(origin);
			return this._grid[vector2Int.x + vector2Int.y * this._gridSize.x].DamageReceiver;
		}

		public override Bounds GetBounds()
		{
			return base.GetComponent<MeshRenderer>().bounds;
		}

		public override bool CanSupportNeighbours()
		{
			// The object supports neighbours only after Init and while at most a third of its
			// tiles are gone. For example, with 30 tiles it still supports them with 10 missing,
			// but not with 11.
			return this._grid != null && this._numMissingTiles <= this._grid.Length / 3;
		}

		public DestructableMaterialDef OverrideMaterialDef;

		private int[] _axes = new int[]
		{
			0,
			1,
			2
		};

		private bool _spawnedBreakCRT;

		private Destructable.Tile[] _grid;

		[SerializeMember]
		private Destructable.Storage[] _gridStorage;

		private HashSet<Vector2Int> _doomedTiles = new HashSet<Vector2Int>();

		private Vector2Int _gridSize;

		private Vector3 _gridOrigin;

		private Bounds _gridRendBounds;

		private float _tileHeight;

		private int _numMissingTiles;

		private const float UnitEps = 0.001f;

		/// <summary>
		/// The four grid neighbours in order +x, -x, +y, -y. The index matches the Decor0..Decor3
		/// slots.
		/// </summary>
		private static readonly Vector2Int[] _nbrDirs = new Vector2Int[]
		{
			new Vector2Int(1, 0),
			new Vector2Int(-1, 0),
			new Vector2Int(0, 1),
			new Vector2Int(0, -1)
		};

		private enum Storage
		{
			NoChanges,
			RemovedTile
		}

		private struct Tile
		{
			public DestructableDamageReceiver DamageReceiver;

			public List<int>[] Triangles;

			public GameObject Decor0;

			public GameObject Decor1;

			public GameObject Decor2;

			public GameObject Decor3;

			public List<Renderer> NearbyRends;
		}
	}
}
