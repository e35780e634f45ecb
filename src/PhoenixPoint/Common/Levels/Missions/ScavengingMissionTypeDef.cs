/*
 * Four mission type definitions that, when a tactical level is set up, attach objectives to the
 * factions filling each mission participant role. Player factions get a win-or-lose objective,
 * which is either wiping out enemies or activating a console. Some also get an objective to
 * protect tagged actors owned by the environment faction, and every player faction gets a
 * minimum-contribution reward objective. Opposing intruder or resident factions get a wipe-enemy
 * objective with no objective data. The steal-aircraft type chains its objectives, so surviving
 * and protecting the aircraft are queued behind the console objective.
 */
using System;
using System.Collections.Generic;
using Base.Defs;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionEffects;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using UnityEngine;
namespace PhoenixPoint.Common.Levels.Missions
{
	[CreateAssetMenu(fileName = "ScavengingMissionTypeDef", menuName = "Defs/Levels/Missions/ScavengingMissionTypeDef")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class ScavengingMissionTypeDef : TacMissionTypeDef
	{
		[Tooltip("If site is in mist, it will scale weight for fixed enemies")]
		public float InMistFixedEnemiesWeightScale = 2f;
		[Tooltip("What to use, when there are no enemies from nearby aliens bases")]
		public List<TacMissionUnitData> DefaultEnemies;
		[Tooltip("Always included in deployment")]
		public List<TacMissionUnitData> FixedEnemies;

		public RangeData ReinforcementsDeploymentPart = new RangeData(0.5f, 0.7f);
		public RangeDataInt ReinforcementsTurns = new RangeDataInt(5, 8);

		[Header("Obejctives")]
		public MissionObjectiveData KillAllEnemiesObjective;
		public MissionObjectiveData ProtectCratesObjective;
		public MissionObjectiveData BaseRewardObjective;

		/// <summary>
		/// Factions are looked up by participant role each time the method runs. A role with no
		/// faction gives an empty loop, so the matching objectives are simply not added.
		/// </summary>
		public override void SetupFactionObjectives(TacticalLevelController tacticalLevel)
		{
			List<TacticalFaction> playerFactions = GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Player);
			List<TacticalFaction> intruderFactions = GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Intruder);
			TacticalFaction environmentFaction = GetFactionFromParticipants(tacticalLevel, TacMissionParticipant.Environment);
			foreach (TacticalFaction playerFaction in playerFactions)
			{
				// Marked as both a victory and a defeat objective, so this single objective
				// decides the mission outcome for the player either way.
				playerFaction.Objectives.Add(new WipeEnemyFactionObjective(KillAllEnemiesObjective)
				{
					IsVictoryObjective = true,
					IsDefeatObjective = true
				});
				// The crate tag comes from the shared game tags. The protect objective targets
				// actors of the environment faction that carry this tag, so crates must be
				// deployed under the Environment participant to be covered.
				StructuralTargetTypeTagDef invType = CommonHelpers.GetSharedGameTags().ResourceCrateTag;
				playerFaction.Objectives.Add(new ProtectActorFactionObjective(tacticalLevel, ProtectCratesObjective, environmentFaction, invType));
				// The reward objective is added per player faction, after the outcome objectives.
				AddMinContributionObjective(playerFaction, BaseRewardObjective);
			}
			foreach (var intruderFaction in intruderFactions)
			{
				// Built without objective data, so the intruders' copy carries no
				// MissionObjectiveData, unlike the player's.
				intruderFaction.Objectives.Add(new WipeEnemyFactionObjective
				{
					IsVictoryObjective = true,
					IsDefeatObjective = true
				});
			}
		}
	}
	/// <summary>
	/// The player must activate a console and then hold out for SurviveTurns turns while keeping
	/// the tagged aircraft alive.
	/// </summary>
	[CreateAssetMenu(fileName = "StealAircraftMissionTypeDef", menuName = "Defs/Levels/Missions/StealAircraftMissionTypeDef")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class StealAircraftMissionTypeDef : TacMissionTypeDef
	{
		public MissionTagDef ZoneTagDef;
		[Header("Objectives")]
		public MissionObjectiveData InteractWithConsoleObjective;
		public ActivateConsoleFactionObjective.ActivateConsoleObjectiveData ObjectiveData;
		public TacticalFactionEffectDef StealEffectDef;
		public MissionObjectiveData SurviveTurnsMissionObjective;
		public MissionObjectiveData ProtectMissionObjective;
		public MissionObjectiveData BaseRewardObjective;

		public int WinBeforeTurn = 5;
		public int SurviveTurns = 5;
		public override void SetupFactionObjectives(TacticalLevelController tacticalLevel)
		{
			List<TacticalFaction> playerFactions = GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Player);
			TacticalFaction environmentFaction = GetFactionFromParticipants(tacticalLevel, TacMissionParticipant.Environment);
			List<TacticalFaction> scavengerFactions = GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Residents);

			foreach (var playerFaction in playerFactions)
			{
				// The def itself is passed in, giving the console objective access to this mission
				// type's settings.
				var consoleObjective = new ActivateConsoleFactionObjective(InteractWithConsoleObjective, ObjectiveData, this)
				{
					IsVictoryObjective = true,
					IsDefeatObjective = true,
					IsUiHidden = false,
					IsUiSummaryHidden = false,
				};

				// SurviveTurns sets the turn count. Like the console objective, this one is
				// flagged as both victory and defeat.
				var surviveObjective = new SurviveTurnsFactionObjective(SurviveTurnsMissionObjective, SurviveTurns)
				{
					IsVictoryObjective = true,
					IsDefeatObjective = true,
					IsUiSummaryHidden = false
				};

				// StealEffectDef rides on the survive objective, which only enters play through
				// NextOnSuccess, so the effect is tied to the console succeeding rather than to
				// mission start.
				surviveObjective.EffectsOnAdded = new[] { StealEffectDef };

				// The aircraft is found by the same InteractableTagDef the console objective uses.
				// It is a defeat-only objective: losing the aircraft can fail the mission, but
				// keeping it never wins on its own.
				var protectAircraftObjective = new ProtectActorFactionObjective(tacticalLevel, ProtectMissionObjective, environmentFaction, ObjectiveData.InteractableTagDef)
				{
					IsVictoryObjective = false,
					IsDefeatObjective = true,
					IsUiHidden = false,
					IsUiSummaryHidden = false
				};

				// Only the console objective is added directly. The survive and protect objectives
				// exist solely as its success follow-ups.
				consoleObjective.NextOnSuccess = new FactionObjective[] { surviveObjective, protectAircraftObjective };
				playerFaction.Objectives.Add(consoleObjective);

				AddMinContributionObjective(playerFaction, BaseRewardObjective);
			}
			// Resident factions here get a victory-only wipe objective, with IsDefeatObjective
			// left unset, unlike the scavenging and crate missions.
			foreach (TacticalFaction scavengerFaction in scavengerFactions)
			{
				scavengerFaction.Objectives.Add(new WipeEnemyFactionObjective
				{
					IsVictoryObjective = true,
				});
			}
		}
	}
	/// <summary>
	/// Structured like the scavenging mission, except the opposing role is Residents instead of
	/// Intruders.
	/// </summary>
	[CreateAssetMenu(fileName = "StealCratesMissionTypeDef", menuName = "Defs/Levels/Missions/StealCratesMissionTypeDef")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class StealCratesMissionTypeDef : TacMissionTypeDef
	{
		[Header("Geoscape")]
		public ResourceType[] StolenResourceType;
		[Header("Objectives")]
		public MissionObjectiveData DefeatEnemiesObjective;
		public MissionObjectiveData ProtectCratesObjective;
		public MissionObjectiveData BaseRewardObjective;

		public override void SetupFactionObjectives(TacticalLevelController tacticalLevel)
		{
			List<TacticalFaction> playerFactions = GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Player);
			List<TacticalFaction> scavengerFactions = GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Residents);
			TacticalFaction environmentFaction = GetFactionFromParticipants(tacticalLevel, TacMissionParticipant.Environment);

			foreach (var playerFaction in playerFactions)
			{
				playerFaction.Objectives.Add(new WipeEnemyFactionObjective(DefeatEnemiesObjective)
				{
					IsVictoryObjective = true,
					IsDefeatObjective = true
				});
				StructuralTargetTypeTagDef invType = CommonHelpers.GetSharedGameTags().ResourceCrateTag;
				playerFaction.Objectives.Add(new ProtectActorFactionObjective(tacticalLevel, ProtectCratesObjective, environmentFaction, invType));
				AddMinContributionObjective(playerFaction, BaseRewardObjective);
			}
			foreach (var scavengerFaction in scavengerFactions)
			{
				scavengerFaction.Objectives.Add(new WipeEnemyFactionObjective
				{
					IsVictoryObjective = true,
					IsDefeatObjective = true
				});
			}
		}
	}
	/// <summary>
	/// A single console objective decides the player's outcome, with no protect or survive
	/// follow-ups.
	/// </summary>
	[CreateAssetMenu(fileName = "StealResearchMissionTypeDef", menuName = "Defs/Levels/Missions/StealResearchMissionTypeDef")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class StealResearchMissionTypeDef : TacMissionTypeDef
	{
		[Header("Objectives")]
		public MissionObjectiveData InteractWithConsoleObjective;
		public MissionObjectiveData BaseRewardObjective;
		public ActivateConsoleFactionObjective.ActivateConsoleObjectiveData ObjectiveData;

		[Header("Rewards")]
		public int DefaultResearchPointsReward = 1000;

		public override void SetupFactionObjectives(TacticalLevelController tacticalLevel)
		{
			List<TacticalFaction> playerFactions = GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Player);
			List<TacticalFaction> scavengerFactions = GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Residents);
			foreach (TacticalFaction playerFaction in playerFactions)
			{
				playerFaction.Objectives.Add(new ActivateConsoleFactionObjective(InteractWithConsoleObjective, ObjectiveData, this)
				{
					IsVictoryObjective = true,
					IsDefeatObjective = true
				});

				AddMinContributionObjective(playerFaction, BaseRewardObjective);
			}
			// Residents get a victory-only wipe objective, matching the steal-aircraft mission.
			foreach (TacticalFaction scavengerFaction in scavengerFactions)
			{
				scavengerFaction.Objectives.Add(new WipeEnemyFactionObjective()
				{
					IsVictoryObjective = true,
				});
			}
		}
	}
}
