/*
 * Interface whose only member exposes a Timing value.
 */
namespace Base.Core
{
    public interface TimeSource
    {
        Timing Timing { get; }
    }
}
