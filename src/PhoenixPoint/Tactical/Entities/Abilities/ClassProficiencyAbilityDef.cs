/*
 * Asset definition for a tactical ability that ties a set of class tags to an array of ability
 * defs, with a flag for whether it takes part in showing class icons.
 */
using Base.Entities.Abilities;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	[CreateAssetMenu(fileName = "ClassProficiencyAbilityDef", menuName = "Defs/Abilities/Tactical/ClassProficiencyAbility")]
	[SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
	public class ClassProficiencyAbilityDef : TacticalAbilityDef
	{
		[Header("Proficiency Ability")]
		public GameTagsList ClassTags;

		public AbilityDef[] AbilityDefs;
		[Tooltip("Should this ability be included in displaying class icons")]
		public bool UseViewElementsForClass;
	}
}
