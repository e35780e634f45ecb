/*
 * Comparison operators for threshold checks. Equals is 0, so it is the default.
 */
namespace Base.Entities.Effects.ApplicationConditions
{
    public enum ThresholdCondition
    {
        Equals,
        LesserThan,
        GreaterThan,
        LesserThanOrEqualTo,
        GreaterThanOrEqualTo
    }
}
