namespace Base.Core
{
    /// <summary>
    /// The channels of an ActionComponent. Each channel plays one action at a time; actions on
    /// different channels play side by side.
    /// </summary>
    public enum ActionChannel
    {
        ActorActions,
        ActorReactions,
        Navigation
    }
}
