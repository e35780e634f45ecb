/*
 * Ability that turns the actor toward a chosen direction, applies the shield-deployed status from
 * its def with that direction, and then waits for the action's animation to end. The source item's
 * EquipmentDef is passed with the status. GetDeployedClip returns the loop clip of that item's
 * animation action.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class DeployShieldAbility : TacticalAbility
	{
		public override bool HasValidTargets
		{
			get
			{
				return true;
			}
		}

		public DeployShieldAbilityDef DeployShieldAbilityDef
		{
			get
			{
				return (DeployShieldAbilityDef)base.BaseDef;
			}
		}

		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			base.PlayAction((PlayingAction action) => this.DeployShield(action), parameter);
		}

		private IEnumerator<NextUpdate> DeployShield(PlayingAction action)
		{
			Vector3 direction;
			// Uses the target's direction unless there is no target or that direction is about
			// zero (within 1E-05). In those cases the actor's current facing is used instead.
			if (action.Param != null && !((TacticalAbilityTarget)action.Param).Direction.IsZero(1E-05f))
			{
				direction = ((TacticalAbilityTarget)action.Param).Direction;
			}
			else
			{
				direction = base.TacticalActor.transform.forward;
			}
			// A NaN direction is only logged, and deployment still goes ahead.
			if (direction.IsNaN())
			{
				Debug.LogError("Deploying shield direction is NaN! " + direction.ToString(), base.TacticalActor);
			}
			direction = direction.normalized;
			yield return base.Timing.Call(base.TacticalActor.TacticalNav.Face(direction, false), null);
			// The source must be an Equipment here, or the cast throws.
			PhoenixPoint.Tactical.Entities.Equipments.EquipmentDef equipmentDef = ((PhoenixPoint.Tactical.Entities.Equipments.Equipment)base.Source).EquipmentDef;
			base.TacticalActor.Status.ApplyStatus<ShieldDeployedStatus>(this.DeployShieldAbilityDef.ShieldDeployedStatusDef, equipmentDef).DeployDirection = direction;
			base.TacticalActor.TacticalActorView.ShowNotification("Ability", new object[]
			{
				this
			});
			// Holds the action open until the ActionEnd animation event arrives, with 10 passed as
			// the wait limit.
			yield return base.Timing.Call(base.AnimEvents.WaitForEvent("ActionEnd", 10f), null);
			yield break;
		}

		public AnimationClip GetDeployedClip()
		{
			AnimationClip loop = base.TacticalActor.ActorAnimActions.GetAnimAction<TacActorSimpleItemAnimActionDef>(base.Source).Clips.Loop;
			// A missing clip is logged, and null is still returned to the caller.
			if (loop == null)
			{
				Debug.LogError(string.Concat(new string[]
				{
					"DeployShieldAbility with def ",
					this.DeployShieldAbilityDef.name,
					" of actor ",
					base.TacticalActor.name,
					" does not contain a valid deploy shield animation action"
				}), base.TacticalActor);
			}
			return loop;
		}
	}
}
