/*
 * Runs an effect on a whole tactical faction rather than on one actor. ApplyToFaction binds the
 * faction and lets subclasses act through OnApplyToFaction. When the def is faction-only, it can
 * also run the def's ActorEffectDef on every actor of the faction. If the effect is persistent, it
 * is then registered with the faction and the turn is recorded, after which StartTurn and EndTurn
 * retrigger it and EndTurn removes it once DurationTurns have passed. The serialized Applied flag
 * tells a reload apart from a first apply, so one-off work is not repeated after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using Base.UI;
using UnityEngine;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Effects;

namespace PhoenixPoint.Tactical.Levels.FactionEffects
{
    [SerializeType(InheritCustomCreateFrom = typeof(Defineable))]
    public class TacticalFactionEffect : Effect, ITurnBased
    {
        public TacticalFactionEffect()
        {
        }

        public TacticalFactionEffectDef TacticalFactionEffectDef => this.Def<TacticalFactionEffectDef>();

        public TacticalFaction TacticalFaction { get; private set; }

        public int TurnNumber => TacticalFaction.TurnNumber;

        /// <summary>
        /// An effect is persistent when it is faction-only (ApplyToFactionMembers false) or when it
        /// has a turn or enter-play trigger. A non-persistent effect is never added to the faction
        /// and never records TurnApplied.
        /// </summary>
        public bool Persistent =>
            !TacticalFactionEffectDef.ApplyToFactionMembers
            || TacticalFactionEffectDef.OnStartTurn
            || TacticalFactionEffectDef.OnEndTurn
            || TacticalFactionEffectDef.OnActorEnterPlay;

        /// <summary>
        /// -1, the def default, means no limit. A value of 0 makes the first EndTurn remove the
        /// effect, because TurnNumber - TurnApplied &gt;= 0 already holds.
        /// </summary>
        public bool HasDurationInTurns => TacticalFactionEffectDef.DurationTurns >= 0;

        [SerializeMember]
        public int TurnApplied { get; protected set; } = -1;

        [SerializeMember]
        public bool Applied { get; protected set; }

        /// <summary>
        /// True while a loaded effect is being reapplied. It is cleared at the first EndTurn, so
        /// StartTurn triggers are suppressed until an EndTurn has run.
        /// </summary>
        protected bool _deserializing { get; private set; }

        protected override void OnApply(EffectTarget target)
        {
            base.OnApply(target);
            var faction = TacUtil.GetTacticalFaction(target.Object);
            if (faction == null)
            {
                // Only targets that TacUtil can map to a tactical faction are accepted; any other
                // target throws.
                throw new ArgumentException(
                    $"Tactical faction not found in target. Object: {target.Object}");
            }
            this.ApplyToFaction(faction);
        }

        public void ApplyToFaction(TacticalFaction faction)
        {
            // Applied is serialized, so it is true only when this object came from a save. On a
            // first apply it is false.
            _deserializing = Applied;
            TacticalFaction = faction;
            OnApplyToFaction();
            // The one-shot OnApply trigger runs only on a fresh apply, and only for faction-only
            // effects.
            if (TacticalFactionEffectDef.OnApply && !TacticalFactionEffectDef.ApplyToFactionMembers && !_deserializing)
            {
                Trigger();
            }

            // Non-persistent effects stop here: they are not added to the faction, and Applied
            // stays false.
            if (!Persistent)
            {
                return;
            }
            // Unapply removes this handler under the same condition, so the two conditions must
            // stay matched.
            if (TacticalFactionEffectDef.OnActorEnterPlay && !TacticalFactionEffectDef.ApplyToFactionMembers)
            {
                TacticalFaction.TacticalLevel.ActorEnteredPlayEvent += OnActorEnteredPlay;
            }
            TacticalFaction.AddFactionEffect(this);
            // On reload the saved TurnApplied must be kept; overwriting it would restart the
            // duration from the load turn.
            if (_deserializing) return;
            TurnApplied = TurnNumber;
            Applied = true;
        }

        protected virtual void OnApplyToFaction()
        {
        }

        public static TacticalFactionEffect ApplyToFaction(DefRepository repo, TacticalFactionEffectDef def, TacticalFaction tacticalFaction)
        {
            var effect = repo.Instantiate<TacticalFactionEffect>(def, null, null, null);
            effect.ApplyToFaction(tacticalFaction);
            return effect;
        }

        protected void Unapply()
        {
            if (TacticalFactionEffectDef.OnActorEnterPlay && !TacticalFactionEffectDef.ApplyToFactionMembers)
            {
                TacticalFaction.TacticalLevel.ActorEnteredPlayEvent -= OnActorEnteredPlay;
            }
            this.TacticalFaction.RemoveFactionEffect(this);
        }

        private void OnActorEnteredPlay(TacticalActorBase actor)
        {
            // Only actors of this faction that have not yet entered play are handled.
            if (actor.TacticalFaction != TacticalFaction || actor.HasEnteredPlay)
            {
                return;
            }

            var targetActors = this.GetTargetActors();
            if (targetActors.Contains(actor) &&
                !TacticalFactionEffectDef.ApplyToFactionMembers)
            {
                TriggerForActor(actor);
            }
        }

        public void Trigger()
        {
            var targetActors = this.GetTargetActors();
            foreach (var targetActor in targetActors)
            {
                TriggerForActor(targetActor);
            }
        }

        private void TriggerForActor(TacticalActorBase actor)
        {
            var target = TacUtil.GetActorEffectTarget(actor, null);
            Effect.Apply(Repo, TacticalFactionEffectDef.ActorEffectDef, target, this);
        }

        protected IEnumerable<TacticalActorBase> GetTargetActors()
        {
            return this.TacticalFaction.TacticalActors;
        }

        public virtual void StartTurn()
        {
            if (this.TacticalFactionEffectDef.OnStartTurn &&
                !this.TacticalFactionEffectDef.ApplyToFactionMembers &&
                !_deserializing)
            {
                this.Trigger();
            }
        }

        public virtual void EndTurn()
        {
            // The trigger fires before the duration check, so an end-turn effect still runs on its
            // final turn before it is removed.
            if (this.TacticalFactionEffectDef.OnEndTurn &&
                !this.TacticalFactionEffectDef.ApplyToFactionMembers)
            {
                this.Trigger();
            }
            _deserializing = false;
            // Example: an effect applied on turn 3 with DurationTurns 2 survives the end of turn 4
            // (4-3=1). It is removed at the end of turn 5 (5-3=2).
            if (this.HasDurationInTurns && this.TurnNumber - TurnApplied >= this.TacticalFactionEffectDef.DurationTurns)
            {
                Unapply();
            }
        }
    }
}
