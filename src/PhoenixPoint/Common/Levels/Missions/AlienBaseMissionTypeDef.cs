/*
 * Mission type for alien base assaults. It holds reinforcement ranges, the game tag marking the
 * actor to kill, mutation and damage scales, fixed enemies and two sets of objective data.
 * SetupFactionObjectives turns that data into objectives on the tactical level's player and
 * resident factions.
 */
using Base.Serialization;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
    [SerializeType(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef))]
    [CreateAssetMenu(fileName = "AlienBaseMissionTypeDef", menuName = "Defs/Levels/Missions/AlienBaseMissionTypeDef")]
    public class AlienBaseMissionTypeDef : TacMissionTypeDef
    {
        [Header("Aliens Deployment:")]
        public RangeData ReinforcementsDeploymentPart = new RangeData(0.5f, 0.7f);
        public RangeDataInt ReinforcementsTurns = new RangeDataInt(6, 10);
        [Tooltip("Tag that is used to find which actor must be killed on the mission")]
        public GameTagDef KillTargetGameTag;
        [Tooltip("Weight scaling for mutations from nearby bases (does not apply to monster)")]
        public float SupportMutationsWeightScale = 0.3f;
        [Tooltip("Damage scale when faction is fightning alien (same as haven defense)")]
        public float DeploymentDamageScale = 0.1f;
        public TacMissionUnitData[] FixedEnemies;

        public MissionObjectiveData KillTargetObjective;
        public MissionObjectiveData BaseRewardObjective;

        /// <summary>
        /// Each player faction gets a kill objective that counts for both victory and defeat, then
        /// a minimum contribution reward objective with -1 passed to it. Each resident faction wins
        /// by wiping out its enemies and loses when wiped out.
        /// </summary>
        public override void SetupFactionObjectives(TacticalLevelController tacticalLevel)
        {
            var player = TacMissionTypeDef.GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Player);
            foreach (TacticalFaction item in player)
            {
                // Both flags are set on this one objective, so it is tied to the player's victory
                // and to its defeat.
                item.Objectives.Add(new KillActorAlienBaseFactionObjective(this.KillTargetObjective, this.KillTargetGameTag)
                {
                    IsDefeatObjective = true,
                    IsVictoryObjective = true
                });
            }
            {
                // Reward objectives are added in a second pass over the same player list, after
                // all kill objectives; the extra braces only scope this loop.
                foreach (TacticalFaction item in player)
                {
                    TacMissionTypeDef.AddMinContributionObjective(item, BaseRewardObjective, -1);
                }
            }

            // Residents are looked up separately; factions in neither participant group get no
            // objectives from this method.
            foreach (TacticalFaction item in TacMissionTypeDef.GetFactionsFromParticipants(tacticalLevel, TacMissionParticipant.Residents))
            {
                item.Objectives.Add(new WipeEnemyFactionObjective
                {
                    IsVictoryObjective = true,
                    IsDefeatObjective = true
                });
            }
        }
    }
}
