/*
 * Defines a Unity asset, created from the Defs/Levels menu, that stores settings for geoscape log
 * messages: an integer trigger list, localized message texts and Wwise sound events. The class
 * holds data only and has no methods, so whatever uses it reads the public fields directly.
 */
using Base.Defs;
using Base.UI;
using UnityEngine;
using Event = AK.Wwise.Event;

namespace PhoenixPoint.Geoscape.Levels
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "GeoscapeLogMessagesDef", menuName = "Defs/Levels/GeoscapeLogMessagesDef")]
    public class GeoscapeLogMessagesDef : BaseDef
    {
        /// <summary>
        /// No order or range is enforced on these values here, and an empty array is a valid asset
        /// value.
        /// </summary>
        public int[] SDIPercentageMessageTriggers;

        /// <summary>
        /// Header attributes only add headings that group fields in the Inspector; they don't
        /// change serialization.
        /// </summary>
        [Header("Timed messages")]
        public LocalizedTextBind PhoenixBaseAtackTimedMessage;

        /// <summary>
        /// Unity serializes these fields by name, so renaming one drops its value from existing
        /// assets.
        /// </summary>
        [Header("Messages")]
        public LocalizedTextBind HavenUnderAttackMessage;
        public LocalizedTextBind HavenRepelledAttackMessage;
        public LocalizedTextBind HavenDestroyedMessage;
        public LocalizedTextBind AlienBaseDestroyedMessage;
        public LocalizedTextBind PhoenixBaseWillBeAttackedMessage;
        public LocalizedTextBind CharacterDiedStarvationMessage;
        public LocalizedTextBind ScanCompletedMessage;
        public LocalizedTextBind FacilityCompletedMessage;
        public LocalizedTextBind ItemManufactureCompletedMessage;
        public LocalizedTextBind ResearchCompletedMessage;
        public LocalizedTextBind FacilityRepairedMessage;
        public LocalizedTextBind FacilityDamagedMessage;
        public LocalizedTextBind AircraftDamagedMessage;
        public LocalizedTextBind AircraftRepairedMessage;
        public LocalizedTextBind SoldierKilledMessage;
        public LocalizedTextBind SoldierExhaustedMessage;
        public LocalizedTextBind AlienCaputredMessage;
        public LocalizedTextBind FactionConstructedZoneMessage;
        public LocalizedTextBind FactionAttutudeChangedMessage;
        public LocalizedTextBind FactionStartedResearchMessage;
        public LocalizedTextBind FactionCompletedResearchMessage;
        public LocalizedTextBind AircraftCrewReadyMessage;
        public LocalizedTextBind ResearchRequirementsMetMessage;
        public LocalizedTextBind CustomMissionCompletedMessage;
        public LocalizedTextBind NotEnoughPowerMessage;
        public LocalizedTextBind PhoenixBaseDestroyedMessage;
        public LocalizedTextBind NotEnoughFoodToFeedMessage;
        public LocalizedTextBind StorageFullMessage;
        public LocalizedTextBind LivingQuartersFullMessage;
        public LocalizedTextBind ContaimentFullMessage;
        public LocalizedTextBind SDIStateMesage;
        public LocalizedTextBind RecruitAutoTransferredMessage;

        /// <summary>
        /// Event is aliased to the Wwise type because UnityEngine, also imported, has its own Event
        /// class, which would otherwise make this name ambiguous.
        /// </summary>
        [Header("Sounds")]
        public Event SoundHavenUnderAttack_NJ;
        public Event SoundHavenUnderAttack_Syn;
        public Event SoundHavenUnderAttack_Anu;
        public Event SoundHavenUnderAttack_Ind;
        public Event SoundHavenDestroyed;
        public Event SoundHavenRecruit;
        public Event SoundScanComplete;
        public Event SoundResearchComplete;
        public Event SoundConstructionComplete;
    }
}
