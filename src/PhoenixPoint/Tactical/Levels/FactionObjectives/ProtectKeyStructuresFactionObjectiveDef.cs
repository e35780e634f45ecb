/*
 * Def for the key-structure protection objective. It builds a ProtectKeyStructuresFactionObjective
 * from the level, the def's objective data and the Environment participant's faction, not from the
 * faction the objective is generated for.
 */
using System;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Levels.FactionEffects;
using UnityEngine;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Levels.FactionEffects;

namespace PhoenixPoint.Tactical.Levels.FactionObjectives
{
    [SerializeType(InheritCustomCreateFrom = typeof(FactionObjectiveDef))]
    [CreateAssetMenu(fileName = "ProtectKeyStructuresFactionObjectiveDef", menuName = "Defs/Levels/Missions/FactionObjectives/Protect Key Structure")]
    public class ProtectKeyStructuresFactionObjectiveDef : FactionObjectiveDef
    {
        protected override FactionObjective GenerateObjective(TacticalLevelController level, TacticalFaction faction)
        {
            // The faction parameter goes unused here; the Environment faction is looked up from
            // the level instead.
            return new ProtectKeyStructuresFactionObjective(level, base.MissionObjectiveData, level.GetTacticalFaction(TacMissionParticipant.Environment));
        }
    }
}
