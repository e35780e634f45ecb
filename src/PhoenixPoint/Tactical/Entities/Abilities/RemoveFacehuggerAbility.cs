/*
 * Kills the passenger of a mind-controlled actor that carries one. GetTargets keeps only such
 * actors. Activate runs RemoveFacehuggerCrt, which casts the source to Equipment, animates the
 * actor and its equipment together, and applies lethal damage to the passenger once the animation
 * raises its event.
 */
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Effects;
using Base.Serialization;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class RemoveFacehuggerAbility : TacticalAbility
	{
		public RemoveFacehuggerAbilityDef RemoveFacehuggerAbilityDef
		{
			get
			{
				return (RemoveFacehuggerAbilityDef)this.BaseDef;
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				return this.GetTargets().Any<TacticalAbilityTarget>();
			}
		}

		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			base.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.RemoveFacehuggerCrt), parameter);
		}

		private IEnumerator<NextUpdate> RemoveFacehuggerCrt(PlayingAction action)
		{
			TacticalAbilityTarget target = (TacticalAbilityTarget)action.Param;
			TacticalActor vehicleActor = (TacticalActor)target.Actor;
			// The actor's default action clip and the equipment's default clip are both replaced
			// by interaction clips picked for this target, so the two animations play together.
			TacActorSimpleInteractionAnimActionDef.InteractionContext actorAnimActionContext = TacActorSimpleInteractionAnimActionDef.MakeContext(((global::PhoenixPoint.Tactical.Entities.Equipments.Equipment)this.Source).EquipmentDef, this.RemoveFacehuggerAbilityDef);
			TacActorSimpleInteractionAnimActionDef actorAnimAction = this.TacticalActor.ActorAnimActions.GetAnimAction<TacActorSimpleInteractionAnimActionDef>(actorAnimActionContext);
			AnimationClip actorInteractionClip = actorAnimAction.GetInteractionClip(this.TacticalActor, vehicleActor);
			this.TacticalActor.AnimatorOverrides[this.TacticalActor.ActorAnimActions.TacActorAnimActionsDef.DefaultActionClip] = actorInteractionClip;
			this.TacticalActor.AnimatorOverrides.ApplyOverrides();
			global::PhoenixPoint.Tactical.Entities.Equipments.Equipment equipment = (global::PhoenixPoint.Tactical.Entities.Equipments.Equipment)this.Source;
			TacItemSimpleInteractionAnimActionDef.InteractionContext itemAnimActionContext = TacItemSimpleInteractionAnimActionDef.MakeContext(this.RemoveFacehuggerAbilityDef);
			TacItemSimpleInteractionAnimActionDef itemAnimAction = equipment.EquipmentDef.TacticalItemAnimations.GetAnimAction<TacItemSimpleInteractionAnimActionDef>(equipment, itemAnimActionContext);
			AnimationClip itemInteractionClip = itemAnimAction.GetInteractionClip(this.TacticalActor, vehicleActor);
			equipment.SideAnimatorOverrides[equipment.EquipmentDef.TacticalItemAnimations.DefaultActionClip] = itemInteractionClip;
			equipment.SideAnimatorOverrides.ApplyOverrides();
			Vector3 targetDirection = (vehicleActor.Pos - this.TacticalActor.Pos).normalized;
			yield return Timing.Call(this.TacticalActor.TacticalNav.Face(targetDirection, false), null);
			this.TacticalActor.TacticalActorView.ShowNotification("Ability", new object[]
			{
				this
			});
			yield return Timing.Call(this.DoActionAnimation(false), null);
			// The interaction action's animator parameters are set on the equipment's side
			// animator, skipping any parameter it does not have.
			foreach (PhoenixPoint.Tactical.Animations.AnimatorParamDef animatorParamDef in actorAnimAction.SubAnimatorParams)
			{
				if (animatorParamDef.AnimatorHasParam(equipment.SideAnimator))
				{
					animatorParamDef.SetAnimatorParam(equipment.SideAnimator);
				}
			}
			// The damage waits for the "RemoveFacehugger" animation event.
			yield return Timing.Call(this.AnimEvents.WaitForEvent("RemoveFacehugger", 10f), null);
			TacticalActorBase ejectedPassenger = vehicleActor.Vehicle.Passengers.First<TacticalActorBase>();
			// The damage is the first passenger's health plus one, so a passenger with 40 health
			// takes 41, always more than it has left. Armour damage is zero.
			float damage = (float)ejectedPassenger.Health + 1f;
			ejectedPassenger.ApplyDamage(new DamageResult
			{
				ArmorDamage = 0f,
				HealthDamage = damage,
				ImpactForce = Vector3.up * 500f,
				DamageOrigin = ejectedPassenger.Pos,
				Source = this
			});
			yield return Timing.Call(this.WaitForActionAnimationEnd(), null);
			yield break;
		}

		/// <summary>
		/// A default target qualifies only when it has a Vehicle with at least one passenger and
		/// carries a MindControlStatus.
		/// </summary>
		public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
		{
			return from t in base.GetDefaultTargets(targetData, sourceActor, sourcePosition)
			where t.Actor.Vehicle != null && t.Actor.Vehicle.Passengers.Any<TacticalActorBase>() && t.Actor.Status.GetStatus<MindControlStatus>() != null
			select t;
		}
	}
}
