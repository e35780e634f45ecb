/*
 * Shared error codes that damage keywords record as results, each wrapping a fixed human-readable
 * message.
 */
using Base.Utils;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
    public static class DamageKeywordResultCodes
    {
        /// <summary>
        /// Initial value of AddStatusDamageKeywordData.StatusResult before any condition is
        /// evaluated.
        /// </summary>
        public readonly static ErrorCode Processing = new ErrorCode("Processing");
        public readonly static ErrorCode Aborted = new ErrorCode("Aborted");
        /// <summary>
        /// Set by the status keyword on equipment hits and on immunity.
        /// </summary>
        public readonly static ErrorCode StatusResisted = new ErrorCode("Status resisted!");
        /// <summary>
        /// Its message is used as the prefix of duplicate-status failure texts.
        /// </summary>
        public readonly static ErrorCode StatusAlreadyProcessed = new ErrorCode("Status already processed during current accumulation.");
        public readonly static ErrorCode DataNotInitialized = new ErrorCode("Damage accumulation not found! Keyword data has not been initialized?");
        public readonly static ErrorCode TargetDoesNotHaveTag = new ErrorCode("Target does not have required tag.");
        public readonly static ErrorCode TargetDataNotGenerated = new ErrorCode("TargetData not found or could not be generated!");
        /// <summary>
        /// Used when the status keyword cannot resolve a receiving actor.
        /// </summary>
        public static readonly ErrorCode CantAddStatusNoPredictor = new ErrorCode("Can't add status to actor in simulation without a predictor! Processing skipped.");
        /// <summary>
        /// Used when the stat-modification keyword cannot resolve a receiving actor.
        /// </summary>
        public readonly static ErrorCode CantAddStatModNoPredictor = new ErrorCode("Can't add StatModification to actor in simulation without a predictor! Processing skipped.");
        public readonly static ErrorCode NoSourceActor = new ErrorCode("No source actor found.");
        public readonly static ErrorCode NoPredictorCantGetActor = new ErrorCode("No predictor! Can't get actor for simulation.");
        /// <summary>
        /// Returned when a keyword that requires health damage sees none.
        /// </summary>
        public readonly static ErrorCode NoHealthDamage = new ErrorCode("Keyword requires health damage to be applied.");
        /// <summary>
        /// Used when the actor is not a TacticalActor, or its zero-bodypart status is not this
        /// bleed status.
        /// </summary>
        public readonly static ErrorCode BleedingRequiresActor = new ErrorCode("Bleeding requires a TacticalActor who can bleed.");
        /// <summary>
        /// Used when a bleed keyword's receiver is not an ItemSlot.
        /// </summary>
        public readonly static ErrorCode BleedingRequiresBodypart = new ErrorCode("Bleed can be added only when hit target is a bodypart.");
    }
}
