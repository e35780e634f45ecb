/*
 * Asset definition for a piece of tactical equipment: how its model is shown and aimed, where it
 * is holstered, its firing effects, its fumble chance without class proficiency, and whether it
 * reloads for free at mission end. Editor validation checks the visuals against these settings.
 * HolsterSlotDef and VisualEffects refer to other definition assets.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalItemDef))]
    [CreateAssetMenu(fileName = "EquipmentDef", menuName = "Defs/Entities/Equipment")]
    public class EquipmentDef : TacticalItemDef
    {
        [Header("Equipment Visuals")]
        public ModelVisibilityType VisibilityType = ModelVisibilityType.VisibleWhenSelected;

        public bool UseAimIK = true;

        public string AimTransform = "AimTransform";

        [Tooltip("Check this if the equipment has problems executing in melee range.")]
        public bool DisableAimIKForMeleeRange;

        public AddonSlotDef HolsterSlotDef;

        public EquipmentVisualEffectsDef VisualEffects;

        [Header("Equipment Gameplay")]
        [Tooltip("Percantage to fail an ability execution when using this equipment without having class proficiency to use it properly.")]
        [Range(0f, 100f)]
        public int FumblePerc = 50;

        public bool FreeReloadOnMissionEnd;

        /// <summary>
        /// The checks only run when SkinData is set; they log errors and do not change any field.
        /// </summary>
        public override void ValidateObject()
        {
            base.ValidateObject();
            if (base.SkinData != null)
            {
                // An empty or whitespace AimTransform skips the prefix check.
                if (!string.IsNullOrWhiteSpace(AimTransform) && !AimTransform.StartsWith("EXT_"))
                {
                    UnityEngine.Debug.LogError((object)("Specified aim transform " + AimTransform + " must start with \"EXT_\" at " + base.name + "."), (UnityEngine.Object)this);
                }
                // IdlePose and DefaultActionClip are tested as Unity objects, so an unassigned
                // clip counts as false. All returns true for an empty variant list, so animations
                // with no variants at all also log the error.
                if ((TacticalItemAnimations.IdlePose || TacticalItemAnimations.DefaultActionClip || TacticalItemAnimations.AnimActions.Length != 0) && base.SkinData.GetAllVariants().All((GameObject obj) => (UnityEngine.Object)(object)obj.GetComponent<Animator>() == null))
                {
                    UnityEngine.Debug.LogError((object)(base.name + " has animations set, but no Animator in the visuals (prefabs)."), (UnityEngine.Object)this);
                }
            }
        }
    }
}
