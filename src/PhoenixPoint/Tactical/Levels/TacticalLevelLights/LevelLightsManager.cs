/*
 * Tracks the level's lights and keeps a cached illumination value for each actor. OnLevelStart
 * subscribes to level events, registers active tagged lights and applies the level's lighting
 * settings. OnLevelEnd unsubscribes and depends on the level stored by OnLevelStart. The cache is
 * updated when an actor enters play or moves into a new tile, and for all map actors on a map
 * update. An actor's entry is removed when it exits play. Illumination blends from the dark value
 * to 1 by the summed light factors.
 */
using Base;
using Base.Core;
using Base.Lighting;
using Base.Utils.Maths;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Effects;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace PhoenixPoint.Tactical.Levels.TacticalLevelLights
{
	public class LevelLightsManager : MonoBehaviour
	{
		public List<LevelLight> Lights { get; } = new List<LevelLight>();

		private TacticalLevelController _tacticalLevel;
		/// <summary>
		/// Keyed by actor. It holds the last result of CalculateIlluminationForActor.
		/// </summary>
		private Dictionary<TacticalActorBase, float> _illuminatedActors = new Dictionary<TacticalActorBase, float>();

		public void RegisterGameLight(LevelLight light)
		{
			// A duplicate registration is ignored, so each light is summed only once.
			if (!Lights.Contains(light))
				Lights.Add(light);
		}

		public void UnregisterGameLight(LevelLight light)
		{
			// Unregistering an unknown light only logs an error.
			if (!Lights.Remove(light))
				Debug.LogError($"Unregistering game light {light.name} which is not registered anyway.", light);
		}

		private void RegisterAllLightsInLevel()
		{
			foreach (var obj in GameObject.FindGameObjectsWithTag("LevelLight"))
			{
				if (!obj.activeInHierarchy)
					continue;

				var lightSource = obj.GetComponent<LevelLight>();
				if (lightSource == null)
				{
					Debug.LogError("No GameLight found at " + obj.name, obj);
					continue;
				}

				RegisterGameLight(lightSource);
			}
		}

		public void OnLevelStart(TacticalLevelController tacticalLevel)
		{
			_tacticalLevel = tacticalLevel;
			_tacticalLevel.ActorMovedInNewTileEvent += OnActorMovedInNewTile;
			_tacticalLevel.Map.OnMapUpdated += OnMapUpdated;
			_tacticalLevel.ActorEnteredPlayEvent += OnActorEnteredPlay;
			_tacticalLevel.ActorExitedPlayEvent += OnActorExitedPlay;

			RegisterAllLightsInLevel();

			if (tacticalLevel.TacticalGameParams.LightingSettingsDef != null)
			{
				GameUtl.GameComponent<LightingManager>().SetLightingSettings(tacticalLevel.TacticalGameParams.LightingSettingsDef);
			}
		}

		/// <summary>
		/// Must follow OnLevelStart, because _tacticalLevel is only set there.
		/// </summary>
		public void OnLevelEnd()
		{
			_tacticalLevel.ActorMovedInNewTileEvent -= OnActorMovedInNewTile;
			_tacticalLevel.Map.OnMapUpdated -= OnMapUpdated;
			_tacticalLevel.ActorEnteredPlayEvent -= OnActorEnteredPlay;
			_tacticalLevel.ActorExitedPlayEvent -= OnActorExitedPlay;
		}

		public float GetIlluminationFactorFor(TacticalActorBase actor)
		{
			if (_illuminatedActors.TryGetValue(actor, out float illumination))
				return illumination;

			// Missing data falls back to full illumination, 1.
			Debug.LogError($"No illumination data found for actor {actor}!!!", actor);
			return 1;
		}

		private void OnActorEnteredPlay(TacticalActorBase actor)
		{
			RecalculateIlluminationForActor(actor, actor.Pos);
		}

		private void OnActorExitedPlay(TacticalActorBase actor)
		{
			_illuminatedActors.Remove(actor);
		}

		private void OnActorMovedInNewTile(TacticalActorBase actor, Vector3 prevpos, Vector3 newTilePos)
		{
			RecalculateIlluminationForActor(actor, newTilePos);
		}

		/// <summary>
		/// A map change can alter lighting anywhere, so every actor on the map is recalculated at
		/// its current position.
		/// </summary>
		private void OnMapUpdated()
		{
			foreach (var actor in _tacticalLevel.Map.GetActors<TacticalActorBase>())
			{
				RecalculateIlluminationForActor(actor, actor.Pos);
			}
		}

		private void RecalculateIlluminationForActor(TacticalActorBase actor, Vector3 gridPos)
		{
			_illuminatedActors[actor] = CalculateIlluminationForActor(actor, gridPos);
		}

		public float CalculateIlluminationForActor(TacticalActorBase actor, Vector3 gridPos)
		{
			float minDarkValue = LightingSettingsCharacters.Instance.IlluminationDarkValue;
			// A dark value of about 1 means lighting makes no difference, so the loop over lights
			// is skipped.
			if (Utl.Equals(minDarkValue, 1, 0.00001f))
                return 1f;

            float illuminationFactor = 0;
			foreach (var light in Lights)
			{
				illuminationFactor += light.CalculateIlluminationFactorFor(actor, gridPos);
			}

			// Mathf.Lerp clamps the sum to the range 0 to 1. With a dark value of 0.3 and a sum of
			// 0.5 the result is 0.65. Any sum above 1 gives 1.
			return Mathf.Lerp(minDarkValue, 1, illuminationFactor);
		}

		public float CalculateIlluminationForPosition(Vector3 gridPos, float visionHeight)
		{
			float minDarkValue = LightingSettingsCharacters.Instance.IlluminationDarkValue;
			if (Utl.Equals(minDarkValue, 1, 0.00001f))
				return 1f;

			float illuminationFactor = 0;
			foreach (var light in Lights)			
				illuminationFactor += light.CalculateIlluminationFactorFor(gridPos, visionHeight, light.Range);			

			return Mathf.Lerp(minDarkValue, 1, illuminationFactor);
		}
	}
}
