/*
 * Collects into one shared def the tag, status and ability assets that game code refers to by
 * role. Gender and substance tags sit in small structs whose helpers test a given tag against one
 * slot or gather every slot through a reflection helper. ResourceUnits pairs resource types with
 * resource tags, and GetResourceType searches it to turn a tag back into its type.
 */
using Base;
using Base.Defs;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels.FactionEffects;
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Utils;

using UnityEngine;
using Base.Entities.Statuses;

namespace PhoenixPoint.Common.Entities.GameTagsSharedData
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "SharedGameTagsDataDef", menuName = "Defs/Tags/Shared Tags Data", order = -100)]
    public class SharedGameTagsDataDef : BaseDef
    {
        public RaceTagDef AlienTag;

        [Tooltip("Tag that marks items as standalone (can exist in inventory on their own).")]
        public GameTagDef StandaloneTag;

        [Tooltip("Tag that marks items are in disabled state (switches to broken visuals).")]
        public GameTagDef DisabledTag;

        [Tooltip("Tag that marks items as manufacturable")]
        public GameTagDef ManufacturableTag;

        [Tooltip("Tag that marks items as a mutation of the Anu faction")]
        public GameTagDef AnuMutationTag;

        [Tooltip("Tag that marks items as ammo")]
        public GameTagDef AmmoTag;

        [Tooltip("Tag that marks items as armor")]
        public GameTagDef ArmorTag;

        [Tooltip("Tag that marks items as mounted to armor")]
        public GameTagDef MountedTag;

        [Tooltip("Tag that marks items as usable by all classes; Also used for deployments limits")]
        public GameTagDef AllClassesItemDef;

        [Tooltip("Tag that marks items as vehicles")]
        public GameTagDef VehicleTag;

        [Tooltip("Tag that marks items as mutog")]
        public GameTagDef MutogTag;

        /// <summary>
        /// Held as an array, so a silence check has to test membership against every entry rather
        /// than compare a single tag.
        /// </summary>
        [Tooltip("Tags that mark weapons and abilities as silent, not revealing actor when shooting/using abilities.")]
        public GameTagDef[] SilentTags;

        [Tooltip("Tag that marks actor as being in stealth, not generating noise when moving.")]
        public GameTagDef CloakedTag;

        [Tooltip("Tag that marks gender.")]
        public GenderTags Genders;

        [Tooltip("Tag that marks substance type.")]
        public SubstanceTags Substances;

        [Tooltip("Tag that marks a human actor.")]
        public GameTagDef HumanTag;

        [Tooltip("Tag that marks a bodypart as evolved version of another bodypart.")]
        public ItemTypeTagDef EvolvedBodypartTag;

        public HumanCustomizationDef HumanCustomization;

        [Tooltip("Item marked with this tag will not be highlighted.")]
        public GameTagDef NoHighlightTag;

        public ActorDeploymentTagDef AnyMissionActorTag;
        public SpecializationDef[] Specializations;

        [Tooltip("Tag that marks which abilities should be used for generating character's personal ability track.")]
        public SkillTagDef PersonalProgressionTag;

        [Tooltip("Tag that marks actors of type \"Resource crate\"")]
        public StructuralTargetTypeTagDef ResourceCrateTag;

        [Tooltip("Tag that marks actors of type \"Key structure\"")]
        public StructuralTargetTypeTagDef KeyStructureTag;

        [Tooltip("Tag that marks actors of type \"Civilians\"")]
        public ClassTagDef CivilianTag;

        [Tooltip("Tag that marks actors of type \"Combatant\"")]
        public GameTagDef CombatantTag;

        [Tooltip("Effect that marks when survive objective started (used for serialization)")]
        public TacticalFactionEffectDef SurviveObjectiveEffectDef;

        /// <summary>
        /// GetResourceType takes the first pair whose tag matches, so a tag listed twice resolves
        /// to its earlier entry.
        /// </summary>
        [Tooltip("Maps ResourceTypes to the proper ResourceTypeTagDefs")]
        public ResourceTypeToTag[] ResourceUnits;


        [Header("Abilities & Statuses")]
        [Tooltip("Tag that marks an actor as paralyzed")]
        public StatusDef ParalyzedStatus;

        [Tooltip("Ability used for Stand By / Sleep")]
        public ApplyStatusAbilityDef StandByAbility;

        /// <summary>
        /// Reads through StandByAbility on each access, so an unassigned ability makes this throw
        /// instead of returning null.
        /// </summary>
        public StatusDef StandByStatusDef => StandByAbility.StatusDef;


        /// <summary>
        /// Scans ResourceUnits linearly; First throws InvalidOperationException when no entry
        /// matches, so every tag passed here needs a pair. With pairs (A, tagA) and (B, tagB),
        /// passing tagB returns B.
        /// </summary>
        public Common.Core.ResourceType GetResourceType(ResourceTypeTagDef resourceTag)
        {
            return ResourceUnits.First(ru => ru.ResourceTag == resourceTag).ResourceType;
        }

        /// <summary>
        /// Marked Serializable so Unity can store the pairs as an array and show them in the
        /// inspector.
        /// </summary>
        [Serializable]
        public struct ResourceTypeToTag
        {
            public Common.Core.ResourceType ResourceType;
            public ResourceTypeTagDef ResourceTag;
        }
    }

    /// <summary>
    /// Two fixed gender slots; each Is helper compares the given tag with one slot using ==, so a
    /// null tag matches an unassigned slot.
    /// </summary>
    [Serializable]
    public struct GenderTags
    {
        public GenderTagDef MaleTag;
        public GenderTagDef FemaleTag;

        /// <summary>
        /// Passes this struct to a reflection helper to gather its GenderTagDef values instead of
        /// naming MaleTag and FemaleTag here.
        /// </summary>
        public IEnumerable<GenderTagDef> GetAllTags()
        {
            return Base.Utils.ReflectionHelper.GetVariableValues<GenderTagDef>(this);
        }

        public bool IsMale(GenderTagDef tag)
        {
            return MaleTag == tag;
        }

        public bool IsFemale(GenderTagDef tag)
        {
            return FemaleTag == tag;
        }
    }

    /// <summary>
    /// Substance counterpart of GenderTags with the same slot comparisons, so a null tag also
    /// matches an unassigned slot.
    /// </summary>
    [Serializable]
    public struct SubstanceTags
    {
        public SubstanceTypeTagDef OrganicTag;
        public SubstanceTypeTagDef MetallicTag;

        public IEnumerable<SubstanceTypeTagDef> GetAllTags()
        {
            // Gathers the SubstanceTypeTagDef values through the same reflection helper rather
            // than listing OrganicTag and MetallicTag.
            return Base.Utils.ReflectionHelper.GetVariableValues<SubstanceTypeTagDef>(this);
        }

        public bool IsOrganic(SubstanceTypeTagDef tag)
        {
            return OrganicTag == tag;
        }

        public bool IsMetallic(SubstanceTypeTagDef tag)
        {
            return MetallicTag == tag;
        }
    }
}
