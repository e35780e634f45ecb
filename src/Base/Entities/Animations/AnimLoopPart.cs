/*
 * Parts of a looping animation. Unset is 0, so it is the default.
 */
namespace Base.Entities.Animations
{
    public enum AnimLoopPart
    {
        Unset,
        Start,
        Loop,
        Stop,
        NotLooping
    }
}
