/*
 * On being added, gives the owning actor the def's class tags and adds each listed ability with
 * that actor as source. When removal starts, it takes those tags and abilities away again.
 * HasValidTargets is always true.
 */
using Base.Core;
using Base.Defs;
using Base.Entities.Abilities;

namespace PhoenixPoint.Tactical.Entities.Abilities;

public class ClassProficiencyAbility : TacticalAbility
{
	public ClassProficiencyAbilityDef ClassProficiencyAbilityDef => this.Def<ClassProficiencyAbilityDef>();

	public override bool HasValidTargets => true;

	public override void AbilityAdded()
	{
		base.AbilityAdded();
		TacticalActorBase.AddGameTags(ClassProficiencyAbilityDef.ClassTags);
		foreach (AbilityDef abilityDef in ClassProficiencyAbilityDef.AbilityDefs)
		{
			TacticalActorBase.AddAbility(abilityDef, TacticalActorBase);
		}
	}

	public override void AbilityRemovingStart()
	{
		base.AbilityRemovingStart();
		TacticalActorBase.RemoveGameTags(ClassProficiencyAbilityDef.ClassTags);
		foreach (AbilityDef abilityDef in ClassProficiencyAbilityDef.AbilityDefs)
		{
			TacticalActorBase.RemoveAbility(abilityDef);
		}
	}
}
