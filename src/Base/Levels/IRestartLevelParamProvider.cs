/*
 * Supplier of level parameters for a restart, plus a path status enumeration.
 */
namespace Base.Levels
{
    public interface IRestartLevelParamProvider
    {
        ILevelParams GetRestartLevelParams();
    }

    public enum PathStatus
    {
        Unprocessed,
        Complete,
        Partial,
        Invalid
    }
}
