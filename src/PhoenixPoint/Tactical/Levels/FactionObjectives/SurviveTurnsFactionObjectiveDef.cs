/*
 * Def for the survive-turns objective. Its SurviveTurns value, 5 by default, is copied into each
 * generated objective along with the mission objective data; the level and faction arguments are
 * not used.
 */
using PhoenixPoint.Common.Levels;
using UnityEngine;
using PhoenixPoint.Common.Levels.Missions;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
    [SerializeType(InheritCustomCreateFrom = typeof(FactionObjectiveDef))]
    [CreateAssetMenu(fileName = "SurviveTurnsFactionObjectiveDef", menuName = "Defs/Levels/Missions/FactionObjectives/Survive Turns")]
    public class SurviveTurnsFactionObjectiveDef : FactionObjectiveDef
    {
        public int SurviveTurns = 5;

        protected override FactionObjective GenerateObjective(TacticalLevelController level, TacticalFaction faction)
        {
            return new SurviveTurnsFactionObjective(MissionObjectiveData, SurviveTurns);
        }
    }
}
