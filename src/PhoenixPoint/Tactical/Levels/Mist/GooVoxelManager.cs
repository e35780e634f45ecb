/*
 * Manages one goo voxel from spawn to decay. On spawn it records the turn, places a tiled nav
 * obstacle over the voxel that disables the goo status's nav areas, invalidates the situation
 * cache and refreshes every actor's gooed status. At each turn end the voxel empties itself once
 * enough turns have passed, and restacking restarts that count. On despawn it removes the obstacle
 * and refreshes the actors again.
 */
using Base;
using Base.Core;
using Base.Levels;
using Base.Levels.Nav;
using Base.Levels.Nav.Tiled;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Mist
{
	[SerializeType]
	public class GooVoxelManager : ITacticalVoxelManager, ITurnBased
	{
		[SerializeMember]
		public int TurnNumberSpawned;

		[SerializeMember]
		private TacticalVoxel _voxel;

		/// <summary>
		/// This field is not marked for serialization, and only OnSpawn creates it.
		/// </summary>
		private NavObstacle CreatedObstacle;

		private TacticalVoxelMatrix _voxelMatrix
		{
			get { return _voxel.Matrix; }
		}

		private INavMesh _navMesh
		{
			get { return _voxelMatrix.TacticalLevel.Map.INavMesh; }
		}

		private GooedStatusDef _gooStatus
		{
			get { return _voxelMatrix.VoxelMatrixData.GooStatusDef; }
		}

		public GooVoxelManager()
		{
		}

		public GooVoxelManager(TacticalVoxel voxel)
		{
			_voxel = voxel;
		}

		public int TurnNumber
		{
			// Falls back to 0 when the level has no first faction.
			get { return _voxel.Matrix.TacticalLevel.FirstFaction?.TurnNumber ?? 0; }
		}

		public void StartTurn()
		{
			
		}

		public void EndTurn()
		{
			// A voxel spawned on turn 3 with a decay of 2 turns empties at the end of turn 5.
			if (TurnNumber - TurnNumberSpawned >= _voxelMatrix.VoxelMatrixData.GooNumberOfTurnsToDecay)
			{
				_voxel.SetVoxelType(TacticalVoxelType.Empty);
			}
		}

		public void OnSpawn()
		{
			TurnNumberSpawned = TurnNumber;
			NavSettings settingsForObstacles = _navMesh.GetNavSettings(_gooStatus.NavAgentToGetObstacleSizeFrom);
			NavAreas navAreas = _navMesh.GetNavAreas(_gooStatus.DisabledNavAreas);
			// The obstacle is sized from the nav settings of the agent named in the goo status
			// def.
			CreatedObstacle = new TiledNavObstacle(_voxel.GameObject, settingsForObstacles, (TiledNav)_navMesh, new NodeAreas(navAreas.AreaMask));
			CreatedObstacle.SetEnabled(true);

			_voxelMatrix.TacticalLevel.SituationCache?.Invalidate();

			//some actors might be on top of voxels (e.g. when gooing landing zone)
			foreach (TacticalActor actor in _voxel.Matrix.TacticalLevel.Map.GetActors<TacticalActor>())
			{
				_voxel.Matrix.UpdateGooedStatus(actor, actor.Pos);
			}
		}

		public void OnDespawn()
		{
			// TacticalVoxel sets its type to Empty before calling OnDespawn, so the status refresh
			// below already sees the voxel as no longer goo.
			CreatedObstacle?.Destroy();

			//some actors might be on top of voxels (e.g. when gooing landing zone)
			foreach (TacticalActor actor in _voxel.Matrix.TacticalLevel.Map.GetActors<TacticalActor>())
			{
				_voxel.Matrix.UpdateGooedStatus(actor, actor.Pos);
			}
		}

		public void OnStack()
		{
			TurnNumberSpawned = TurnNumber;
		}
	}
}
