/*
 * Ways to place a new state on a state stack.
 */
namespace Base.UI
{
    public enum StateStackAction
    {
        PushOnTop,
        ReplaceTop,
        ClearStackAndPush
    }
}
