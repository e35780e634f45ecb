/*
 * Data for RevealEffect: where the reveal goes, what known state it grants, whether to notify, and
 * the direction of the reveal.
 */
using Base.Defs;
using Base.Entities.Effects.ApplicationConditions;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects {	

    /// <summary>
    /// Reveals taregt or targets to another faction
    /// </summary>
	[CreateAssetMenu(fileName = "RevealEffectDef", menuName = "Defs/Effects/Reveal Effect")]
	public class RevealEffectDef : Base.Entities.Effects.EffectDef {
        [Tooltip("To whom should reveal happen?")]
        public RevealTargetType RevealTarget;
        /// <summary>
        /// The state that RevealEffect adds one count of; it defaults to Revealed.
        /// </summary>
        public KnownState KnownState = KnownState.Revealed;

        /// <summary>
        /// Passed through to the vision counter call as its notify flag.
        /// </summary>
        public bool NotifyChange;

        [Tooltip("If disabled target will be revealed to source")]
        public bool RevealSourceToTarget = true;

        public enum RevealTargetType
        {
            /// <summary>
            /// Only the receiving actor's faction gains the state, so this mode needs a source
            /// actor.
            /// </summary>
            TargetFaction,
            /// <summary>
            /// Every faction gains the state through a static vision call.
            /// </summary>
            AllFactions
        }
	}
}
