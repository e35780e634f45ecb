/*
 * Sets mutual relations between pairs of tactical factions when this effect is applied to a
 * faction. It takes the pairs from its def and has the tactical level resolve each participant to
 * a faction. The work is skipped when the effect is being reapplied from saved state, so relations
 * change only on a fresh apply.
 */
using UnityEngine;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Levels.Missions;

namespace PhoenixPoint.Tactical.Levels.FactionEffects
{
    [SerializeType(InheritCustomCreateFrom = typeof(Defineable))]
    public class ChangeRelationFactionEffect : TacticalFactionEffect
    {
        public ChangeRelationFactionEffectDef RelationsFactionEffectDef => this.Def<ChangeRelationFactionEffectDef>();

        protected override void OnApplyToFaction()
        {
            base.OnApplyToFaction();
            // _deserializing is set by ApplyToFaction from the saved Applied flag before this
            // runs, so a reloaded effect does not set the relations a second time.
            if (_deserializing) return;

            foreach (MutualParticipantsRelations relation in this.RelationsFactionEffectDef.Relations)
            {
                TacticalFaction firstFaction = this.TacticalFaction.TacticalLevel.GetTacticalFaction(relation.FirstParticipant);
                TacticalFaction secondFaction = this.TacticalFaction.TacticalLevel.GetTacticalFaction(relation.SecondParticipant);
                if (firstFaction == null || secondFaction == null)
                {
                    Debug.LogError(
                        $"{RelationsFactionEffectDef.name} (of {this.TacticalFaction}) is trying to change relations between faction " +
                        $"{relation.FirstParticipant} -> {firstFaction} and {relation.SecondParticipant} -> {secondFaction} to " +
                        $"{relation.MutualRelation}, but one faction is missing."
                        , RelationsFactionEffectDef
                    );
                    // This returns rather than continues, so one missing faction also stops every
                    // later pair in the list. Pairs handled before it keep their new relation.
                    return;
                }
                TacticalFaction.SetMutualRelation(firstFaction, secondFaction, relation.MutualRelation);
            }
        }
    }
}
