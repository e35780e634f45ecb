/*
 * Publishes one array listing tactical and common data types for other code to read. The list
 * covers mission data, faction objectives, statuses, actor defs and instance data, component and
 * addon defs, item and skin bindings, abilities, events, effects and deployment zone data.
 */
using System;
using Base.Core;
using Base.Entities;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Levels;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using SkinData = PhoenixPoint.Common.Entities.Items.SkinData;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Levels.FactionObjectives;

namespace PhoenixPoint.Tactical.Assets
{
	public static class TacticalAssetsUtils
	{
		/// <summary>
		/// Nested binding and pair types are listed next to their containers, for example AddonDef
		/// with AddonDef.SubaddonBind and InventorySupplementComponentDef with ItemChancePair, so a
		/// nested type is included only by naming it here. Both def types and runtime instance data
		/// types such as TacActorData and TacActorBaseInstanceData appear. The array is built once
		/// when the class is first used, and each type is listed once.
		/// </summary>
		public static Type[] SearchedTypes = new Type[]
		{
			typeof(TacMissionData),
			typeof(TacMissionFactionData),
			typeof(TacMissionTypeDef),
			typeof(TacMissionCratesData),
			typeof(CustomMissionParticipantData),
			typeof(CustomMissionParticipantData.CharactersByDifficultyBind),
			typeof(FactionObjectiveDef),
			typeof(ActivateConsoleFactionObjective.ActivateConsoleObjectiveData),
			typeof(MultiStatusDef),
			typeof(AddAbilityStatusDef),
			typeof(TacActorDef),
			typeof(ActorDeployData),
			typeof(TacActorData),
			typeof(ActorInstanceData),
			typeof(ComponentSetDef),
			typeof(ActorComponentDef),
			typeof(CharacterBodyStateDef),
			typeof(InventoryComponentDef),
			typeof(AddonsComponentDef),
			typeof(InventorySupplementComponentDef),
			typeof(ItemData),
			typeof(AddonsManagerDef),
			typeof(AddonDef),
			typeof(AddonDef.SubaddonBind),
			typeof(InventorySupplementComponentDef.ItemChancePair),
			typeof(AddonSkinDataBase),
			typeof(SkinData.HumanBodyPartVariant),
			typeof(SkinData.HumanoidBodyPartSkinDataDef.VariantBind),
			typeof(SkinData.FilteredSkinDataDef.VariantBind),
			typeof(SkinData.HumanoidFacialHairSkinDataDef.FacialHairByFaceVariantBind),
			typeof(SkinData.HumanoidFacialHairSkinDataDef.FacialHairByFaceTagVariantBind),
			typeof(SkinData.HumanoidFacialHairSkinDataDef.FacialHairByTagVariantBind),
			typeof(SkinData.HumanoidHairSkinDataDef.VariantBind),
			typeof(SkinData.HumanoidHeadSkinDataDef.VariantBind),
			typeof(SkinData.HumanoidHeadSkinDataDef.FaceBind),
			typeof(SkinData.UniformBodyPartSkinDataDef.VariantBind),
			typeof(TacticalAbilityDef),
			typeof(TacticalEventDef),
			typeof(EffectEventData),
			typeof(DamagePayload),
			typeof(BashingAspectDef),
			typeof(MultiEffectDef),
			typeof(MultiTargetEffectDef),
			typeof(SpawnActorEffectDef),
			typeof(ActivateAbilityEffectDef),
			typeof(DropItemsEffectDef),
			typeof(PhoenixPoint.Tactical.Levels.FactionEffects.TacticalFactionEffectDef),
			typeof(TacticalDeployZone),
			typeof(FixedDeployConditionData),
			typeof(TacActorBaseInstanceData)
		};
	}
}
