namespace PhoenixPoint.Common.Utils
{
    /// <summary>
    /// Defines the types of dialog to show in modal dialog system
    /// </summary>
    public enum ModalType
    {
        /// <summary>
        /// Values are implicit and sequential, so inserting a member shifts every later dialog
        /// type's number.
        /// </summary>
        GeoHavenAttackBrief,
        GeoHavenAttackOutcome,
        GeoAlienBaseBrief,
        GeoAlienBaseOutcome,
        GeoScavengeBrief,
        GeoScavengeOutcome,
        GeoPhoenixBaseOutcome,
        LoadPrompt,
        SiteEncounter,
        SiteRecruit,
        CharacterProgressionConfirmCharacter,
        GeoPhoenixBaseDefenseBrief,
        GeoPhoenixBaseDefenseOutcome,
        DualClassPicker,
        GeoResearchComplete,
        GeoAmbushBrief,
        GeoAmbushOutcome,
        HavenInfiltrateBrief,
        HavenInfiltrateOutcome
    }

    /// <summary>
    /// Defines the resulf of a modal dialog
    /// </summary>
    public enum ModalResult
    {
        /// <summary>
        /// Confirm is zero, so a default-initialised ModalResult reads as Confirm.
        /// </summary>
        Confirm,
        Cancel,
        Close
    }

    /// <summary>
    /// Generic callback type for the UIModalSystem functions
    /// </summary>
    public delegate void DialogCallback(ModalResult res);
}
