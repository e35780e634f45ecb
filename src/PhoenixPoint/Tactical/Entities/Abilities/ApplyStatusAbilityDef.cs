/*
 * Configuration asset for ApplyStatusAbility: which status to apply, to which targets, on what
 * trigger, from which source, and whether it is removed along with the ability.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [CreateAssetMenu(fileName = "ApplyStatusAbilityDef", menuName = "Defs/Abilities/Tactical/ApplyStatusAbility")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class ApplyStatusAbilityDef : TacticalAbilityDef
    {
        [Header("Apply Status Ability Settings")]
        public StatusDef StatusDef;

        /// <summary>
        /// When set, activation applies the status to every target instead of only the chosen one.
        /// </summary>
        public bool ApplyStatusToAllTargets;

        /// <summary>
        /// Checked against each target before the status's own conditions; every one must pass.
        /// </summary>
        public EffectConditionDef[] TargetApplicationConditions;

        public StatusApplicationTrigger StatusApplicationTrigger;

        public StatusSource StatusSource;

        public bool RemoveStatusOnAbilityRemoving;

        [Tooltip("Enabled: only count target if it has less Willpower than the ability owner")]
        public bool CheckAgainstTargetWillpower;

        public override void ValidateObject()
        {
            base.ValidateObject();
            // For active defs whose trigger is not ActivateAbility this only logs an error; it
            // neither throws nor changes the trigger.
            if (Active && StatusApplicationTrigger != StatusApplicationTrigger.ActivateAbility)
            {
                Debug.LogError($"Active ApplyStatus abilities like {this} should have StatusApplicationTrigger set to ActivateAbility!", this);
            }
        }
    }
}
