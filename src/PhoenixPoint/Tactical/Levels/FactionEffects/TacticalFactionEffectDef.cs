/*
 * Configures a faction-level effect: how long it lasts, which actor effect it runs, and when it
 * fires. ValidateObject logs an error when the def applies to faction members but every trigger
 * flag is off.
 */
using Base.Entities.Effects;
using UnityEngine;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.FactionEffects
{
    [SerializeType(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef))]
    [CreateAssetMenu(fileName = "FactionEffectDef", menuName = "Defs/Effects/FactionEffects/TacticalFactionEffect")]
    public class TacticalFactionEffectDef : EffectDef
    {
        [Header("Faction Effect Settings")]
        [Tooltip("-1 means infinite. Only counts if it triggers on Start/End Turn or when actor from faction enters play.")]
        public int DurationTurns = -1;

        [Tooltip("Effect which is executed on faction's actors depending on triggers")]
        public EffectDef ActorEffectDef;

        [Header("Effect Triggers")]
        [Tooltip("Does this effect apply to faction actors, or just to the faction itself.")]
        public bool ApplyToFactionMembers = true;

        [ConditionalHideInInspector("ApplyToFactionMembers", false)]
        public bool OnStartTurn;

        [ConditionalHideInInspector("ApplyToFactionMembers", false)]
        public bool OnEndTurn;

        [ConditionalHideInInspector("ApplyToFactionMembers", false)]
        public bool OnActorEnterPlay;

        /// <summary>
        /// Defaults to true, so a faction-only def runs its actor effect once on a fresh apply
        /// unless this is cleared.
        /// </summary>
        [ConditionalHideInInspector("ApplyToFactionMembers", false)]
        public bool OnApply = true;

        public override void ValidateObject()
        {
            base.ValidateObject();
            if (ApplyToFactionMembers && !OnApply && !OnStartTurn && !OnEndTurn && !OnActorEnterPlay)
            {
                Debug.LogError("All triggers are false! Faction effect should trigger at some point!", this);
            }
        }
    }
}
