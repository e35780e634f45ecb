/*
 * An actor that stands for a mission objective. It tracks a serialized completion flag and applies
 * effects from its def when completed, when triggered and when reloaded already completed. It also
 * reports each trigger to the tactical level. TriggerObjective is the entry point: it marks the
 * objective complete and then runs the overridable TriggerObjective_Internal.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Effects;
using Base.Levels;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Objectives
{
	[SerializeType(InheritCustomCreateFrom = typeof(ActorComponent))]
	public class TacticalObjective : TacticalActorBase
	{
		public TacticalObjectiveDef TacticalObjectiveDef => (TacticalObjectiveDef)BaseDef;

		[SerializeMember]
		public bool IsCompleted { get; protected set; }

		public bool CanBeCompleted => TacticalObjectiveDef.CanBeCompleted;

		public override void ProcessInstanceData(ActorInstanceData instanceData)
		{
			base.ProcessInstanceData(instanceData);
			// IsCompleted is restored by serialization without going through SetIsCompleted, so no
			// completion effect ran. The def's reload effect is applied here instead.
			if (IsCompleted)
			{
				ApplyEffect(TacticalObjectiveDef.ObjectiveEffectOnDeserializeIfCompleted, this);
			}
		}

		private Effect ApplyEffect(EffectDef effectDef, TacticalActorBase targetActor)
		{
			// Every effect slot on the def may be left empty, and an empty slot applies nothing.
			if (effectDef == null)
			{
				return null;
			}
			return Effect.Apply(Repo, effectDef, TacUtil.GetActorEffectTarget(targetActor), this);
		}

		public void SetIsCompleted(bool isCompleted)
		{
			// Does nothing if the def forbids completion or the value is unchanged. The completion
			// effect fires only on a false-to-true change, and setting false applies nothing.
			if (CanBeCompleted && isCompleted != IsCompleted)
			{
				IsCompleted = isCompleted;
				if (IsCompleted)
				{
					ApplyEffect(TacticalObjectiveDef.ObjectiveEffectOnComplete, this);
				}
			}
		}

		public void TriggerObjective(TacticalActorBase actor)
		{
			// Only an actor of the objective's own faction triggers it. If CanBeCompleted is
			// false, IsCompleted stays false, so each such trigger runs the internal step again.
			if (!IsCompleted && actor.TacticalFaction == TacticalFaction)
			{
				SetIsCompleted(isCompleted: true);
				TriggerObjective_Internal(actor);
			}
		}

		protected virtual void TriggerObjective_Internal(TacticalActorBase actor)
		{
			// Applies the objective's effect to itself, then the actor effect to the triggering
			// actor, then notifies the level.
			ApplyEffect(TacticalObjectiveDef.ObjectiveEffectOnTrigger, this);
			ApplyEffect(TacticalObjectiveDef.TriggeringActorEffect, actor);
			TacticalLevel.ObjectiveTriggered(this, actor);
		}
	}
}
