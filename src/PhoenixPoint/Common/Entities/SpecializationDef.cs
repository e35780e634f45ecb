/*
 * Defines a class specialization: its view element, class tag, ability track, starting weapons
 * with extra clips, mutations and additional items. GetSpecProficiency finds the class proficiency
 * ability within the ability track. Validation warns when a track is present but holds no such
 * ability.
 */
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
    [CreateAssetMenu(fileName = "SpecializationDef", menuName = "Defs/Entities/Specialization Def")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class SpecializationDef : BaseDef
    {
        [Tooltip("Used for achievement for getting all dual class combos")]
        public string AchievementID;
        public ViewElementDef ViewElementDef;
        public ClassTagDef ClassTag;
        public AbilityTrackDef AbilityTrack;
        public bool IsEliteUnit;

        [Header("Starting weapons")]
        public ItemTypeTagDef[] MainWeapon;
        public uint MainWeaponExtraClips;
        public ItemTypeTagDef[] SecondaryWeapon;
        public uint SecondaryWeaponExtraClips;

        public uint StartingMutations;

        [Header("Additional equipment")]
        public AdditionalInventoryItem[] AdditionalItems;

        public ClassProficiencyAbilityDef GetSpecProficiency()
        {
            // Returns the first slot in track order whose ability is a ClassProficiencyAbilityDef;
            // null slots are skipped. The result is null when there is no track or no such slot.
            return AbilityTrack?.AbilitiesByLevel
                    .Where((AbilityTrackSlot slot) => slot?.Ability is ClassProficiencyAbilityDef)
                    .FirstOrDefault()?.Ability as ClassProficiencyAbilityDef;
        }

        public override void ValidateObject()
        {
            base.ValidateObject();

            // A def without an ability track is not warned about.
            if (this.AbilityTrack != null && this.GetSpecProficiency() == null)
            {
                Debug.LogWarning("Missing class proficiency in SpecializationDef:" + name);
            }
        }

        /// <summary>
        /// One extra item type, with a quantity cap and a flag for whether it needs a ready slot.
        /// </summary>
        [System.Serializable]
        public struct AdditionalInventoryItem
        {
            public ItemTypeTagDef ItemTag;
            public int MaxQuanitity;
            public bool RequiresReadySlot;
        }
    }
}
