/*
 * Represents one cell of the tactical voxel matrix: its type, the manager for that type and a blob
 * GameObject, created on first use, for visuals and sound. SetVoxelType is where the type changes.
 * Setting the current type again restacks the manager. Empty tears the manager down and hides the
 * visuals. A type the matrix ranks higher replaces the current one and creates a Fire or Goo
 * manager. Any real change records the previous type and marks the matrix dirty.
 */
using Base.Levels.Nav;
using Base.Serialization;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.Wwise;
using System.Linq;
using UnityEngine;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using System;

namespace PhoenixPoint.Tactical.Levels.Mist
{
	[SerializeType]
	public class TacticalVoxel
	{
		[SerializeMember]
		private TacticalVoxelType _voxelType;
		/// <summary>
		/// Not marked for serialization, unlike the current type.
		/// </summary>
		private TacticalVoxelType _prevVoxelType;

		private TacticalVoxelBlobComponent _blobComponent;

		public TacticalVoxelMatrix Matrix { get; set; }
		public Vector3Int Indices { get; set; }
		[SerializeMember]
		public Vector3 Position { get; set; }
		public Vector3 Scale { get; set; }

		public int VisitedRefCount { get; set; }

		[SerializeMember]
		public ITacticalVoxelManager VoxelManager { get; private set; }

		public GameObject GameObject { get; private set; }

		public float PropagationFireDamage { get; set; }

		public TacticalVoxelBlobComponent BlobComponent
		{
			get { return _blobComponent; }
		}
	
		private TacticalVoxel()
		{
		}

		public TacticalVoxel(TacticalVoxelMatrix matrix, Vector3Int indices, Vector3 position, Vector3 scale)
		{
			_voxelType = TacticalVoxelType.Empty;
			Matrix = matrix;
			Indices = indices;
			Position = position;
			Scale = scale;
		}

		public bool IsEmpty()
		{
			return _voxelType == TacticalVoxelType.Empty;
		}

		public TacticalVoxelType GetVoxelType()
		{
			return _voxelType;
		}

		public TacticalVoxelType GetPrevVoxelType()
		{
			return _prevVoxelType;
		}

		public TacticalVoxelSound GetSound()
		{
			if (_blobComponent == null)
			{
				return null;
			}

			return _blobComponent.GetSound(_voxelType);
		}

		public TacticalVoxelSound GetPlayingSound()
		{
			if (GameObject == null)
			{
				return null;
			}

			// Searches inactive children too and returns the first sound that is playing, or null
			// if none is.
			TacticalVoxelSound[] sounds = GameObject.GetComponentsInChildren<TacticalVoxelSound>(true);
			return sounds.FirstOrDefault(s => s.IsPlaying);
		}

		public void SetVoxelType(TacticalVoxelType voxelType, float visualsDelay = 0, float voxelValue = 0)
		{
			//propagating can stack fire so reset the damage on that manager
			if (_voxelType == voxelType)
			{
				// A repeated type with no manager, such as mist, falls through, and the priority
				// comparison below decides what happens.
				if (VoxelManager != null)
				{
					VoxelManager.OnStack();
					return;
				}
			}

			TacticalVoxelType prevType = _voxelType;

			if (voxelType == TacticalVoxelType.Empty)
			{
				// The type is stored before the old manager's OnDespawn runs, so that manager sees
				// the voxel as already empty.
				_voxelType = voxelType;

				VoxelManager?.OnDespawn();
				VoxelManager = null;

				DisableSubGameObject();
			}
			else if (Matrix.CompareVoxelTypes(voxelType, _voxelType) > 0)
			{
				_voxelType = voxelType;

				VoxelManager?.OnDespawn();
				VoxelManager = null;

				// The blob is created once and kept, and emptying the voxel only hides its
				// visuals.
				if (GameObject == null)
				{
					GameObject = UnityEngine.Object.Instantiate(Matrix.VoxelMatrixData.BlobPrefab);
					// Raised by half the voxel height so the blob sits centred in the cell above
					// Position.
					GameObject.transform.position = Position + Scale.y * 0.5f * Vector3.up;
					GameObject.transform.localScale = Scale;

					_blobComponent = GameObject.GetComponent<TacticalVoxelBlobComponent>();
					NavAreas walkableNavAreas = Matrix.Map.GetWalkableNavAreas();
					
					//orientate along the nav mesh
					_blobComponent.transform.rotation = Quaternion.FromToRotation(GameObject.transform.up, -1 * Matrix.Map.GetNavNormalAt(Position, walkableNavAreas));
				}

				DisableSubGameObject();
				// The blob must exist before the manager is built, because FireVoxelManager's
				// constructor sends intensity to the sound and blob of the type stored above.
				_blobComponent.SetGameObjectActive(voxelType, true, visualsDelay);

				if (voxelType == TacticalVoxelType.Fire)
				{
					// A voxelValue of 0 starts the fire at full damage.
					VoxelManager = new FireVoxelManager(this, voxelValue);
					PropagationFireDamage = ((FireVoxelManager)VoxelManager).CurrentDamage;
				}
				else if (voxelType == TacticalVoxelType.Goo)
				{
					VoxelManager = new GooVoxelManager(this);
				}

				VoxelManager?.OnSpawn();

				Matrix.VoxelSpawned(this);
			}

			// Skipped on restack and on rejected types, so the matrix is marked dirty only by real
			// changes.
			if (_voxelType != prevType)
			{
				_prevVoxelType = prevType;
				Matrix.IsDirty = true;
			}
		}

		private void DisableSubGameObject()
		{
			// There is nothing to hide before the first non-empty type has created the blob.
			if (_blobComponent == null)
			{
				return;
			}

			_blobComponent.SetGameObjectActive(TacticalVoxelType.Fire, false);
			_blobComponent.SetGameObjectActive(TacticalVoxelType.Goo, false);
			_blobComponent.SetGameObjectActive(TacticalVoxelType.Mist, false);

			_blobComponent.FireVisuals.Sound.gameObject.SetActive(false);
			_blobComponent.GooVisuals.Sound.gameObject.SetActive(false);
			_blobComponent.MistVisuals.Sound.gameObject.SetActive(false);
		}

		public void SetTouchingGround(bool touching)
		{
			_blobComponent.SetTouchingGround(touching);
		}

		public void SetIsBorder(bool isBorder)
		{
			_blobComponent.SetIsBorder(isBorder);
		}

		public void SetVisualQuality(OptionsManager.GraphicLevel quality)
		{
			if (_blobComponent.CurrentActive != null)
			{
				_blobComponent.CurrentActive.SetQualityLevel(quality);
			}
		}

		public DamageTypeBaseEffectDef GetDamageTypeDef()
		{
			switch (_voxelType)
			{
				case TacticalVoxelType.Fire:
					return Matrix.VoxelMatrixData.FireDamageTypeDef;

				case TacticalVoxelType.Goo:
					return Matrix.VoxelMatrixData.GooDamageTypeDef;
			}

			// Empty and mist voxels have no damage type.
			return null;
		}
	}
}
