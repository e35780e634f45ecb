/*
 * Mission type for ambushes. It holds default and fixed enemy lists, a mist weight scale,
 * reinforcement ranges, and data for a survive-then-evacuate chain. SetupFactionObjectives gives
 * each player faction a survive-turns objective flagged only for defeat. When that objective
 * succeeds, it leads to an evacuation objective flagged for both victory and defeat, which carries
 * EvacuateUnlock in its unlock-on-added list.
 */
using System.Collections.Generic;
using Base.Serialization;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using PhoenixPoint.Tactical.Levels.FactionEffects;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
    [SerializeType(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef), PreviousFullNames = new string[] { "Assets.Code.PhoenixPoint.Common.Levels.Missions.AmbushMissionTypeDef" })]
    [CreateAssetMenu(fileName = "AmbushMissionTypeDef", menuName = "Defs/Levels/Missions/AmbushMissionTypeDef")]
    public class AmbushMissionTypeDef : TacMissionTypeDef
    {
        [Tooltip("What to use, when there are no enemies from nearby aliens bases")]
        public List<TacMissionUnitData> DefaultEnemies;
        [Tooltip("Always included in deployment")]
        public List<TacMissionUnitData> FixedEnemies;
        [Tooltip("If site is in mist, it will scale weight for fixed enemies")]
        public float InMistFixedEnemiesWeightScale = 2.0f;

        public RangeData ReinforcementsDeploymentPart = new RangeData(0.5f, 0.7f);
        // Defaults to the range 5–8 turns; ReinforcementsDeploymentPart above defaults to 0.5–0.7.
        public RangeDataInt ReinforcementsTurns = new RangeDataInt(5, 8);

        [Header("Obejctives")]
        public int SurviveTurns = 5;
        public MissionObjectiveData SurviveTurnsMissionObjective;

        public MissionObjectiveData EvacuateObjective;
        public TacticalLevelLockTagDef EvacuateUnlock;
        public TacticalFactionEffectDef EnemyAlertedFactionEffectDef;

        public override void SetupFactionObjectives(TacticalLevelController tacticalLevel)
        {
            List<TacticalFaction> playerFactions = GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Player);
            List<TacticalFaction> intruders = GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Intruder);

            foreach (TacticalFaction playerFaction in playerFactions)
            {
                // Survive carries only the defeat flag; the victory flag sits on the evacuate
                // objective that follows it.
                var survive = new SurviveTurnsFactionObjective(SurviveTurnsMissionObjective, SurviveTurns)
                {
                    IsDefeatObjective = true
                };
                var evacuate = new EvacuateFactionObjective(EvacuateObjective)
                {
                    IsVictoryObjective = true,
                    IsDefeatObjective = true,
                    UnlockOnAdded = new TacticalLevelLockTagDef[]
                    {
                        EvacuateUnlock
                    }
                };
                // Evacuate is reachable only through NextOnSuccess; it is not added to the
                // faction's list directly.
                survive.NextOnSuccess = new[]
                {
                    evacuate

                };
                // Only the survive objective is added, and only for player factions; intruders get
                // no objectives from this method.
                playerFaction.Objectives.Add(survive);
            }
        }
    }
}
