/*
 * Collects what one ability use did to a single actor and turns it into voice and sound events.
 * The constructor snapshots the actor in a DamageTracker and subscribes to its status-applied
 * event, so AppliedStatuses fills while the ability resolves. Callers add entries to DisabledItems
 * directly. RaiseDamageEvents then picks at most one event per damaged actor, and
 * RaiseSoldierShootingEvents picks the shooter's reactions. UnsubscribeFromEvents must run
 * afterwards to detach the handler.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Entities.Statuses;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Eventus;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class TacticalAbilityReport
	{
		public HashSet<TacticalItem> DisabledItems = new HashSet<TacticalItem>();

		public TacticalActor DamagedActor;

		public DamageTracker ActorTracker;

		public List<Status> AppliedStatuses = new List<Status>();

		private static SharedTacticalSoundEventsDef SharedSoundEvents => SharedData.GetSharedDataFromGame().SharedSoundEvents;

		/// <summary>
		/// The subscription lives until UnsubscribeFromEvents is called. Until then every status
		/// applied to the actor is recorded here.
		/// </summary>
		public TacticalAbilityReport(TacticalActor actor)
		{
			DamagedActor = actor;
			ActorTracker = new DamageTracker();
			ActorTracker.SetPrototype(DamagedActor);
			actor.Status.OnStatusApplied += StatusAppliedHandler;
		}

		private void StatusAppliedHandler(Status status)
		{
			AppliedStatuses.Add(status);
		}

		public static void RaiseDamageEvents(IEnumerable<TacticalAbilityReport> reports)
		{
			foreach (TacticalAbilityReport report in reports)
			{
				report.RaiseDamageEventsOfReport();
			}
		}

		/// <summary>
		/// Only the first matching case raises an event, in this order: a disabled weapon, a
		/// disabled body part that has speed or provides a hand, a bleed status, health loss over
		/// half of max, health loss over 30 percent of max, and finally a disabled shield item. For
		/// example, with Health.Max 100 and a negated Delta of 40, 40 &gt; 30 but not &gt; 50, so
		/// MinorInjury is raised.
		/// </summary>
		private void RaiseDamageEventsOfReport()
		{
			// Dead actors raise none of these events.
			if (DamagedActor.IsDead)
			{
				return;
			}
			foreach (TacticalItem disabledItem in DisabledItems)
			{
				if (disabledItem is Weapon)
				{
					DamagedActor.TacActorEventusComponent.RaiseEvent(SharedSoundEvents.WeaponDisabled);
					return;
				}
			}
			foreach (TacticalItem disabledItem in DisabledItems)
			{
				if (disabledItem.IsBodyPart && (!Utl.Equals(disabledItem.BodyPartAspect.Speed, 0f) || (disabledItem.ParentItemSlot != null && disabledItem.ParentItemSlot.ItemSlotDef.ProvidesHand)))
				{
					DamagedActor.TacActorEventusComponent.RaiseEvent(SharedSoundEvents.LimbDisabled);
					return;
				}
			}
			if (AppliedStatuses.OfType<BleedStatus>().Any())
			{
				DamagedActor.TacActorEventusComponent.RaiseEvent(SharedSoundEvents.Bleed);
			}
			else if ((float)(-ActorTracker.HealthTracker.Delta) > 0.5f * (float)DamagedActor.Health.Max)
			{
				DamagedActor.TacActorEventusComponent.RaiseEvent(SharedSoundEvents.SeriousInjury);
			}
			else if ((float)(-ActorTracker.HealthTracker.Delta) > 0.3f * (float)DamagedActor.Health.Max)
			{
				DamagedActor.TacActorEventusComponent.RaiseEvent(SharedSoundEvents.MinorInjury);
			}
			else
			{
				foreach (TacticalItem disabledItem in DisabledItems)
				{
					if (disabledItem.OwnTags.Contains(SharedSoundEvents.ShieldItem))
					{
						DamagedActor.TacActorEventusComponent.RaiseEvent(SharedSoundEvents.ShieldBuffDisabled);
						break;
					}
				}
			}
		}

		public void UnsubscribeFromEvents()
		{
			DamagedActor.Status.OnStatusApplied -= StatusAppliedHandler;
		}

		/// <summary>
		/// Does nothing unless both actors exist and are enemies. A target with no report counts as
		/// Missed and a dead target raises EnemyKilled. Otherwise Taunt and SuccessfulAttack can
		/// both fire: with a weapon max health damage of 60 and a negated Delta of 40, 40 &gt; 0
		/// raises Taunt and 40 &gt; 30 raises SuccessfulAttack.
		/// </summary>
		public static void RaiseSoldierShootingEvents(Weapon weapon, AttackType attackType, TacticalActor shooterActor, TacticalActor targetActor, TacticalAbilityReportContainer abilityReports)
		{
			if (shooterActor == null || targetActor == null || shooterActor.TacticalFaction.GetRelationTo(targetActor.TacticalFaction) != FactionRelation.Enemy)
			{
				return;
			}
			TacticalAbilityReport tacticalAbilityReport = abilityReports.TryFindAbilityReport(targetActor);
			if (tacticalAbilityReport == null)
			{
				shooterActor.TacActorEventusComponent.RaiseEvent(SharedData.GetSharedDataFromGame().SharedSoundEvents.Missed);
				return;
			}
			if (targetActor.IsDead)
			{
				shooterActor.TacActorEventusComponent.RaiseEvent(SharedData.GetSharedDataFromGame().SharedSoundEvents.EnemyKilled);
				return;
			}
			if ((float)(-tacticalAbilityReport.ActorTracker.HealthTracker.Delta) > 0f)
			{
				shooterActor.TacActorEventusComponent.RaiseEvent(SharedData.GetSharedDataFromGame().SharedSoundEvents.Taunt);
			}
			weapon.GetMaxHealthAndArmorDamage(targetActor, attackType, out var healthDamage, out var _);
			if ((float)(-tacticalAbilityReport.ActorTracker.HealthTracker.Delta) > 0.5f * healthDamage)
			{
				shooterActor.TacActorEventusComponent.RaiseEvent(SharedData.GetSharedDataFromGame().SharedSoundEvents.SuccessfulAttack);
			}
		}
	}
}
