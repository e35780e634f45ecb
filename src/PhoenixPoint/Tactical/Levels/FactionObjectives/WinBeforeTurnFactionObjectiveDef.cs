/*
 * Def for the win-before-turn objective. It passes its WinBeforeTurn value, 5 by default, and the
 * mission objective data to each new objective, ignoring the level and faction arguments.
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
    [CreateAssetMenu(fileName = "WinBeforeTurnFactionObjective", menuName = "Defs/Levels/Missions/FactionObjectives/Win Before Turn")]
    public class WinBeforeTurnFactionObjectiveDef : FactionObjectiveDef
    {
        public int WinBeforeTurn = 5;

        protected override FactionObjective GenerateObjective(TacticalLevelController level, TacticalFaction faction)
        {
            return new WinBeforeTurnFactionObjective(MissionObjectiveData, WinBeforeTurn);
        }
    }
}
