/*
 * Chooses an item animation for an ability interaction. MakeContext wraps the ability def, and
 * Match accepts it when Abilities is empty or lists it. GetInteractionClip picks Self for the
 * actor itself, or OtherLow or OtherHigh by the other actor's crouch.
 */
using System;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Utils.Dbg;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	[DontCreateDefaultDefInstance]
	[CreateAssetMenu(menuName = "Defs/Animations/Item Simple Interaction Anim Action", fileName = "ItemSimpleInteractionAnimActionDef")]
	public class TacItemSimpleInteractionAnimActionDef : TacItemAnimActionBaseDef
	{
		public class InteractionContext
		{
			public AbilityDef AbilityDef { get; }

			public InteractionContext(AbilityDef abilityDef)
			{
				AbilityDef = abilityDef;
			}
		}

		public AnimationClip Self;

		public AnimationClip OtherLow;

		public AnimationClip OtherHigh;

		public TacticalAbilityDef[] Abilities;

		public static InteractionContext MakeContext(TacticalAbilityDef abilityDef)
		{
			return new InteractionContext(abilityDef);
		}

		public override bool Match(object context)
		{
			// A direct cast: a context of another type throws, and a null one throws when its
			// ability is read.
			InteractionContext interactionContext = (InteractionContext)context;
			// An empty Abilities list accepts any ability.
			if (!((Abilities.Length == 0) | (Array.IndexOf(Abilities, interactionContext.AbilityDef) >= 0)))
			{
				return false;
			}
			return true;
		}

		public AnimationClip GetInteractionClip(TacticalActor executingActor, TacticalActor otherActor)
		{
			AnimationClip result = Self;
			if (otherActor != executingActor)
			{
				// If the other actor is crouching, OtherLow is used; otherwise OtherHigh.
				result = (otherActor.TacticalPerception.IsCrouching() ? OtherLow : OtherHigh);
			}
			return result;
		}

		public override void ValidateObject()
		{
			base.ValidateObject();
			// Only logs when all three clips are null; a single set clip passes, so a clip used
			// above may still be null.
			if (Self == null && OtherHigh == null && OtherLow == null)
			{
				Diag.LogError(base.name + " has anim action of type " + GetType().Name + " that has null clip in it.", this);
			}
		}
	}
}
