using Base.Defs;

namespace Base.Eventus
{
    /// <summary>
    /// Decides whether an event is played in a given context.
    /// </summary>
    public abstract class BaseEventFilterDef : BaseDef
    {
        public abstract bool ShouldPlayEvent(BaseEventContext context);
    }
}
