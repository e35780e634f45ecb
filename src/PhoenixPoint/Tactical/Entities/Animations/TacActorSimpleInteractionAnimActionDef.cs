/*
 * Chooses an actor animation for an interaction between an item and an ability. Callers build an
 * InteractionContext with MakeContext and pass it to Match. An entry matches when the item def is
 * in Items and, if Abilities is non-empty, the ability def is listed too. GetInteractionClip then
 * chooses Self when the actor acts on itself. Otherwise the other actor's crouch picks OtherLow or
 * OtherHigh.
 */
using System;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Animations;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(menuName = "Defs/Animations/Actor Simple Interaction Anim Action", fileName = "Actor SimpleInteractionAnimActionDef")]
	public class TacActorSimpleInteractionAnimActionDef : TacActorAnimActionBaseDef
	{
		/// <summary>
		/// Pairs the item and ability defs that Match checks; ToString prints them for logs.
		/// </summary>
		public class InteractionContext
		{
			public ItemDef ItemDef { get; }

			public TacticalAbilityDef AbilityDef { get; }

			public InteractionContext(ItemDef itemDef, TacticalAbilityDef abilityDef)
			{
				ItemDef = itemDef;
				AbilityDef = abilityDef;
			}

			public override string ToString()
			{
				// A null def prints as an empty name.
				return "Interaction context: " + ((ItemDef != null) ? ItemDef.name : null) + " + " + ((AbilityDef != null) ? AbilityDef.name : null);
			}
		}

		public EquipmentDef[] Items;

		public TacticalAbilityDef[] Abilities;

		public AnimationClip Self;

		public AnimationClip OtherLow;

		public AnimationClip OtherHigh;

		public AnimatorParamDef[] SubAnimatorParams;

		public override void ValidateObject()
		{
			base.ValidateObject();
			if (Items.Any((EquipmentDef item) => item == null))
			{
				Debug.LogError("AnimAction " + base.name + " has missing item.", this);
			}
			if (Abilities.Any((TacticalAbilityDef ability) => ability == null))
			{
				Debug.LogError("AnimAction " + base.name + " has missing ability.", this);
			}
		}

		public static InteractionContext MakeContext(ItemDef itemDef, TacticalAbilityDef abilityDef)
		{
			return new InteractionContext(itemDef, abilityDef);
		}

		public override bool Match(object context)
		{
			// A direct cast: any context other than an InteractionContext throws, and a null
			// context throws on the next line.
			InteractionContext interactionContext = (InteractionContext)context;
			// An empty Items list never matches, unlike Abilities below.
			if (Array.IndexOf(Items, interactionContext.ItemDef) < 0)
			{
				return false;
			}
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
				// A crouching target gives OtherLow, a standing one gives OtherHigh.
				result = (otherActor.TacticalPerception.IsCrouching() ? OtherLow : OtherHigh);
			}
			return result;
		}
	}
}
