/*
 * Describes an action-point cost modifier that can be serialized as data: AbilityQualifies checks
 * a TacticalAbility against optional skill-tag, equipment-tag and proficiency filters, and
 * GetActionPointsModValue turns a base value into a clamped result according to
 * ActionPointModType.
 */
using System;
using System.Linq;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[Serializable]
	public class TacticalAbilityCostModification
	{
		[Range(-1f, 1f)]
		public float ActionPointMod = -0.25f;

		public SkillTagDef TargetAbilityTagDef;

		public GameTagDef EquipmentTagDef;

		public bool RequiresProficientEquipment;

		public TacticalAbilityModificationType ActionPointModType;

		/// <summary>
		/// Each filter applies only when its field is set, so with no tag defs and
		/// RequiresProficientEquipment false every ability qualifies.
		/// </summary>
		public bool AbilityQualifies(TacticalAbility ability)
		{
			if (TargetAbilityTagDef != null && !ability.TacticalAbilityDef.SkillTags.Contains(TargetAbilityTagDef))
			{
				return false;
			}
			if (EquipmentTagDef != null && (ability.Equipment == null || !ability.Equipment.GameTags.Contains(EquipmentTagDef)))
			{
				return false;
			}
			if (RequiresProficientEquipment && (ability.Equipment == null || !ability.TacticalActor.IsProficientWithEquipment(ability.Equipment)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// For example, with base 0.5 and ActionPointMod -0.25, Add gives 0.25, Multiply gives
		/// -0.125 clamped to 0, Set gives 0 after clamping, and None gives 0 whatever the base.
		/// </summary>
		public float GetActionPointsModValue(float baseValue, float min = 0f, float max = 1f)
		{
			switch (ActionPointModType)
			{
			case TacticalAbilityModificationType.None:
				return 0f;
			case TacticalAbilityModificationType.Set:
				return Mathf.Clamp(ActionPointMod, min, max);
			case TacticalAbilityModificationType.Add:
				return Mathf.Clamp(baseValue + ActionPointMod, min, max);
			case TacticalAbilityModificationType.Multiply:
				return Mathf.Clamp(baseValue * ActionPointMod, min, max);
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
	}
}
