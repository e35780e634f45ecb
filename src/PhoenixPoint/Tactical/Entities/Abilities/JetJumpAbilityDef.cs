/*
 * Holds the tuning read by JetJumpAbility: arc shape and sampling, extra landing nav areas, fumble
 * chance for unproficient actors, leap animation choice and facing tilt, and events raised at the
 * apex and on death. DefTarget ties it to that ability class.
 */
using System;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;
using PhoenixPoint.Common.Core;
using System;
using System.Runtime.CompilerServices;
using Base;
using Base.UI;
using Base.Core;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using Base.Serialization;
using Base.UI.MessageBox;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    [DefTarget(typeof(JetJumpAbility))]
    [CreateAssetMenu(fileName = "JetJumpAbilityDef", menuName = "Defs/Abilities/Tactical/JetJump")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalAbilityDef))]
    public class JetJumpAbilityDef : TacticalAbilityDef
    {
        /// <summary>
        /// Number of samples GetPathPointsTo takes along the arc; 0 yields an empty list.
        /// </summary>
        public int TesellationPoints = 15;
        /// <summary>
        /// Passed to the trajectory as its height-to-width ratio each time it is reset.
        /// </summary>
        public float HeightToWidth = 0.2f;
        [Tooltip("PerceptionRange less than 0 does not override the default")] 
        public float PerceptionRange = 0.1f;
        /// <summary>
        /// When non-empty, these areas are added during the jump and used when testing whether the
        /// actor can stand at a target.
        /// </summary>
        public string[] ExtraLandingNavAreas;
        public GameTagDef ProficiencyTag;

        [Tooltip("Percantage to fail execution without having proficiency.")]
        [Range(0, 100)]
        public int FumblePerc = 50;
        /// <summary>
        /// Scales the pitch GetFacing adds; it has no effect when UseLeapAnimation is set.
        /// </summary>
        public float DynamicTilt = 1f;
        public bool UseLeapAnimation;

        [Tooltip("Only visual tweak of the leap anim stretch, change it if the leap animation ends too soon or too late")]
        public float LeapAnimScaleRefValue = 14f;
        public float LeapAnimScaleCorrectionAmplitude = 0.7f;
        public TacticalEventDef HighestPointFXEvent;
        public TacticalEventDef DyingEvent;
    }
}
