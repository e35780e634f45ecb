/*
 * Supplies a damage multiplier for damage the actor takes, deals, or both, as chosen by flags on
 * its def. Incoming damage is scaled when its source is within Range of the actor. Outgoing damage
 * is scaled when the target actor is within Range and passes the def's tag check. A negative Range
 * removes the distance check.
 */
using System;
using System.Linq;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class DamageMultiplierStatus : TacStatus, IDamageMultiplier
	{
		public DamageMultiplierStatusDef DamageMultiplierStatusDef
		{
			get
			{
				return (DamageMultiplierStatusDef)this.BaseDef;
			}
		}

		public DamageMultiplierType MultiplierType
		{
			get
			{
				return this.DamageMultiplierStatusDef.MultiplierType;
			}
		}

		public bool AffectsDamageType(DamageTypeBaseEffectDef damageType)
		{
			// An empty DamageTypeDefs list matches every damage type.
			return this.DamageMultiplierStatusDef.DamageTypeDefs.Length == 0 || this.DamageMultiplierStatusDef.DamageTypeDefs.Contains(damageType);
		}

		public float GetMultiplier(object source, IDamageReceiver target)
		{
			// Incoming takes precedence. With both flags set and this actor as the target, the
			// outgoing branch is skipped, and an Incoming-only status gives 1 for any other
			// target.
			if (this.MultiplierType.HasFlag(DamageMultiplierType.Incoming) && target.GetActor() == this.TacticalActorBase)
			{
				return this.GetIncomingMultiplier(source);
			}
			if (this.MultiplierType.HasFlag(DamageMultiplierType.Outgoing))
			{
				return this.GetOutgoingMultiplier(target);
			}
			return 1f;
		}

		private float GetIncomingMultiplier(object source)
		{
			// A negative Range, or a missing source, applies the multiplier whatever the distance,
			// and so does a source that resolves to no actor.
			if (Utl.LesserThan(this.DamageMultiplierStatusDef.Range, 0f, 1E-05f) || source == null)
			{
				return this.DamageMultiplierStatusDef.Multiplier;
			}
			TacticalActorBase sourceTacticalActorBase = TacUtil.GetSourceTacticalActorBase(source);
			if (sourceTacticalActorBase == null)
			{
				return this.DamageMultiplierStatusDef.Multiplier;
			}
			// The actors' distance is compared with Range after it is extended by the source
			// actor's nav agent radius.
			float range = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(this.DamageMultiplierStatusDef.Range, sourceTacticalActorBase);
			if (Utl.LesserThanOrEqualTo((this.TacticalActorBase.Pos - sourceTacticalActorBase.Pos).magnitude, range, 1E-05f))
			{
				return this.DamageMultiplierStatusDef.Multiplier;
			}
			return 1f;
		}

		private float GetOutgoingMultiplier(IDamageReceiver target)
		{
			float result = 1f;
			// A missing target gets the multiplier, while a target without an actor gets 1.
			if (target == null)
			{
				return this.DamageMultiplierStatusDef.Multiplier;
			}
			TacticalActorBase actor = target.GetActor();
			if (actor == null)
			{
				return result;
			}
			bool inRange = Utl.LesserThan(this.DamageMultiplierStatusDef.Range, 0f, 1E-05f);
			if (!inRange)
			{
				float range = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(this.DamageMultiplierStatusDef.Range, actor);
				inRange = Utl.LesserThanOrEqualTo((this.TacticalActorBase.Pos - actor.Pos).magnitude, range, 1E-05f);
			}
			// Both the range test and HasGameTags on OutgoingDamageTargetTags must pass for the
			// multiplier to apply.
			if (inRange && actor.HasGameTags(this.DamageMultiplierStatusDef.OutgoingDamageTargetTags, false))
			{
				result = this.DamageMultiplierStatusDef.Multiplier;
			}
			return result;
		}
	}
}
