using System.Collections.Generic;
using System.Linq;
using Base.Defs;

namespace Base.Eventus
{
    /// <summary>
    /// An event: the name it is raised by (several names are separated by commas), the filters
    /// that must all pass, and the handler data blocks played when it passes.
    /// </summary>
    public abstract class BaseEventDef : BaseDef
    {
        public string Name;

        public BaseEventFilterDef[] Filters = new BaseEventFilterDef[0];

        public abstract List<BaseEventData> EventDataHandlers { get; }

        public T GetEventDataHandler<T>() where T : BaseEventData
        {
            return EventDataHandlers.OfType<T>().FirstOrDefault();
        }

        public bool HasName(string eventName)
        {
            return !string.IsNullOrEmpty(Name) && Name.Split(',').Any(n => n.Trim() == eventName);
        }

        public bool ShouldPlay(BaseEventContext context)
        {
            return Filters == null || Filters.All(f => f == null || f.ShouldPlayEvent(context));
        }
    }
}
