/*
 * Designer-set data for the stance switch ability: a display flag, the two transition clips and
 * the stance status it toggles.
 */
using Base.Serialization.General;
using PhoenixPoint.Common;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "SwitchStanceAbilityDef", menuName = "Defs/Abilities/Tactical/SwitchStanceAbility")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class SwitchStanceAbilityDef : TacticalAbilityDef
    {
        /// <summary>
        /// True means the ability is displayed only while a stance status is active; false, only
        /// while none is.
        /// </summary>
        [Header("Switch Stance Ability")]
        public bool DisplayInStabilityStance;
        public AnimationClip StabilityStanceIn;
        public AnimationClip StabilityStanceOut;
        /// <summary>
        /// Applied on entering and removed on leaving; whether it is present chooses between the
        /// two clips.
        /// </summary>
        public StanceStatusDef stanceStatusDef;
    }
}
