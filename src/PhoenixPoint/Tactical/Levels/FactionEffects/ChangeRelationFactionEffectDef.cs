/*
 * Data asset for the relation-changing effect. It holds a list of participant pairs and the mutual
 * relation to set between each pair, and ChangeRelationFactionEffect walks that list in order when
 * it applies.
 */
using System.Collections.Generic;
using Base.Serialization.General;
using UnityEngine;
using PhoenixPoint.Common.Levels.Missions;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Levels.FactionEffects
{
    [SerializeType(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef))]
    [CreateAssetMenu(fileName = "ChangeRelationFactionEffectDef", menuName = "Defs/Effects/FactionEffects/ChangeRelationFactionEffect")]
    public class ChangeRelationFactionEffectDef : TacticalFactionEffectDef
    {
        public List<MutualParticipantsRelations> Relations;
    }
}
