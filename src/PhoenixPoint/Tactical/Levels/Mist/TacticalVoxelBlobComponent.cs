/*
 * Switches a voxel blob between its fire, goo and mist visual controllers. It also passes
 * intensity, border and ground-contact settings to whichever controller is active. Sound objects
 * switch at once, while the visuals can be delayed by a coroutine.
 */
using System;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Wwise;
using UnityEngine;
using System.Collections;

namespace PhoenixPoint.Tactical.Levels.Mist
{
	public class TacticalVoxelBlobComponent : MonoBehaviour
	{
		public TacticalVoxelTypeBlobController FireVisuals;
		public TacticalVoxelTypeBlobController GooVisuals;
		public TacticalVoxelTypeBlobController MistVisuals;
		public bool _isBorder;

		public TacticalVoxelTypeBlobController CurrentActive { get; private set; } 

		public void SetGameObjectActive(TacticalVoxelType type, bool active, float visualsDelay = 0f)
		{
			TacticalVoxelSound sound = GetSound(type);
			sound.gameObject.SetActive(active);

			// Any delay below Single.Epsilon, including zero and negative values, applies at once.
			if (visualsDelay < Single.Epsilon)
			{
				SetVisualsActive(type, active);
				return;
			}

			StartCoroutine(SetGameObjectActiveCrt(type, active, visualsDelay));
		}

		private IEnumerator SetGameObjectActiveCrt(TacticalVoxelType type, bool active, float visualsDelay)
		{
			yield return new WaitForSeconds(visualsDelay);

			SetVisualsActive(type, active);
		}

		private void SetVisualsActive(TacticalVoxelType type, bool active, bool useAnimation = true)
		{
			TacticalVoxelTypeBlobController controller = GetVisuals(type);

			if (active)
			{
				CurrentActive = controller;
				// Spawn runs only for a controller that is not already active, so activating it
				// again does not replay its animation.
				if (!controller.gameObject.activeSelf)
				{
					controller.Spawn(useAnimation);
				}
			}
			else
			{
				// Turning a type off despawns the current controller whatever type was passed.
				// When several types are turned off in a row, only the first call despawns
				// anything.
				if (CurrentActive != null)
				{
					CurrentActive.Despawn(useAnimation);
				}
				CurrentActive = null;
			}

			controller.gameObject.SetActive(active);
		}

		public void SetVoxelProperties(float intensity, bool isBorder)
		{
			if (CurrentActive == null)
			{
				return;
			}

			SetIntensity(intensity);
			SetIsBorder(isBorder);
		}

		public void SetIsBorder(bool isBorder)
		{
			// The border flag is stored even when no controller is active.
			_isBorder = isBorder;
			if (CurrentActive == null)
			{
				return;
			}

			CurrentActive.SetIsBorder(isBorder);
		}

		public void SetTouchingGround(bool touching)
		{
			if (CurrentActive == null)
			{
				return;
			}

			CurrentActive.SetTouchingGround(touching);
		}

		public void SetIntensity(float intensity)
		{
			if (CurrentActive != null)
			{
				CurrentActive.SetIntensity(intensity);
			}
		}

		public TacticalVoxelSound GetSound(TacticalVoxelType type)
		{
			return GetVisuals(type).Sound;
		}

		private TacticalVoxelTypeBlobController GetVisuals(TacticalVoxelType type)
		{
			switch (type)
			{
				case TacticalVoxelType.Fire:
					return FireVisuals;

				case TacticalVoxelType.Goo:
					return GooVisuals;

				case TacticalVoxelType.Mist:
					return MistVisuals;
			}

			// Empty has no visuals.
			return null;
		}
	}
}
