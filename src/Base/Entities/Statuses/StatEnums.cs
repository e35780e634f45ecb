/*
 * Enumerations for which part of a stat changes, how a modification applies, and how results are
 * rounded.
 */
namespace Base.Entities.Statuses
{
    public enum StatChangeType
    {
        Value,
        Min,
        Max,
        OverchargeCapacity,
        MinimumDelta
    }

    public enum StatModificationType
    {
        None,
        Add,
        Multiply,
        AddMax,
        MultiplyMax,
        AddMin,
        MultiplyMin,
        AddRestrictedToBounds,
        MultiplyRestrictedToBounds
    }

    public enum StatRoundingMode
    {
        Round,
        Floor,
        Ceil,
        Health,
        /// <summary>
        /// None is the last member, so a default StatRoundingMode is Round (0), not None.
        /// </summary>
        None
    }
}
