/*
 * Single predicate that decides from CameraDirectorState whether the filter passes.
 */
namespace Base.Cameras.Filters
{
    public interface ICameraFilterNode
    {
        bool Filter(CameraDirectorState state);
    }
}
