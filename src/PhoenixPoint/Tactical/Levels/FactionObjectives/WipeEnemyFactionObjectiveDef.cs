/*
 * Def for the wipe-enemy objective. It creates a WipeEnemyFactionObjective from the mission
 * objective data alone, has no settings of its own, and does not use the level or faction passed
 * in.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Levels;
using UnityEngine;
using PhoenixPoint.Common.Levels.Missions;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
    [SerializeType(InheritCustomCreateFrom = typeof(FactionObjectiveDef))]
    [CreateAssetMenu(fileName = "WipeEnemyFactionObjectiveDef", menuName = "Defs/Levels/Missions/FactionObjectives/Wipe Enemy Participant")]
    public class WipeEnemyFactionObjectiveDef : FactionObjectiveDef
    {
        protected override FactionObjective GenerateObjective(TacticalLevelController level, TacticalFaction faction)
        {
            return new WipeEnemyFactionObjective(MissionObjectiveData);
        }
    }
}
