/*
 * Ends an actor's turn: it always reports having targets, and on activation it runs the base
 * activation, then shows an "EndTurn" notification on the actor's view with the ability as its
 * argument.
 */
using Base;
using Base.Defs;
using Base.Entities.Abilities;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class EndTurnAbility : TacticalAbility
	{
		public EndTurnAbilityDef EndTurnAbilityDef
		{
			get
			{
				return this.Def<EndTurnAbilityDef>();
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				return true;
			}
		}

		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			this.TacticalActor.TacticalActorView.ShowNotification("EndTurn", new object[]
			{
				this
			});
		}
	}
}
