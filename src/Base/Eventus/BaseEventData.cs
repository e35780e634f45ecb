using System;

namespace Base.Eventus
{
    /// <summary>
    /// One block of handler data of an event def; the EventusManager hands it to the handlers
    /// registered for its type.
    /// </summary>
    [Serializable]
    public class BaseEventData
    {
        [NonSerialized]
        public BaseEventDef EventDef;
    }
}
