/*
 * Chooses an actor animation for an ability. Match accepts an Ability only if the actor's selected
 * equipment, root body parts and hand count pass the filters and the ability's def is listed in
 * AbilityDefs. A null context matches only an entry with no abilities listed. ValidateObject
 * reports null abilities and body-part entries that lack a BodyPartAspectDef.
 */
using System;
using System.Linq;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	[CreateAssetMenu(menuName = "Defs/Animations/Actor Simple Ability Anim Action", fileName = "TacActorSimpleAbilityAnimActionDef")]
	public class TacActorSimpleAbilityAnimActionDef : TacActorAnimActionBaseDef
	{
		public AbilityDef[] AbilityDefs;

		[Tooltip("Bodypart filter, if set, match Abilities AND Bodyparts")]
		public TacticalItemDef[] Bodyparts;

		[Tooltip("Actor's selected equipment will be checked against this list")]
		public TacticalItemDef[] Equipments;

		[Tooltip("This is ignored if selected equipment filter is available. -1 value means ignore this filter.")]
		public int NumberOfHands = -1;

		public AnimationClip Clip;

		public override void ValidateObject()
		{
			base.ValidateObject();
			if (AbilityDefs.Any((AbilityDef item) => item == null))
			{
				Debug.LogError("AnimAction " + base.name + " has missing item.", this);
			}
			TacticalItemDef itemDef = Bodyparts?.FirstOrDefault((TacticalItemDef item) => item.BodyPartAspectDef == null);
			if (itemDef != null)
			{
				Debug.LogError("AnimAction " + base.name + " has item set in the body part list, that are not actual body parts. The item: " + itemDef.name, this);
			}
		}

		public override bool Match(object context)
		{
			if (context == null)
			{
				// An entry with no abilities is the one picked when there is no ability context.
				return AbilityDefs.Length == 0;
			}
			Ability ability = context as Ability;
			if (ability == null)
			{
				return false;
			}
			TacticalActor tacticalActor = ability.Actor as TacticalActor;
			// With an equipment filter, having nothing selected fails the match.
			if (Equipments.Length != 0 && (tacticalActor.Equipments.SelectedEquipment == null || Array.IndexOf(Equipments, tacticalActor.Equipments.SelectedEquipment.EquipmentDef) < 0))
			{
				return false;
			}
			// An empty Bodyparts list passes; otherwise one root addon listed in Bodyparts is
			// enough.
			bool bodypartsMatch = Bodyparts.Length == 0 || tacticalActor.AddonsManager.RootAddon.Any((Addon bp) => Bodyparts.Contains(bp.AddonDef));
			// Any negative value turns the check off. With no equipment selected, the null never
			// equals a count, so a set NumberOfHands fails.
			bool handsMatch = NumberOfHands < 0 || tacticalActor.Equipments.SelectedEquipment?.HandsToUse == NumberOfHands;
			if (bodypartsMatch && handsMatch)
			{
				return Array.IndexOf(AbilityDefs, ability.AbilityDef) >= 0;
			}
			return false;
		}
	}
}
