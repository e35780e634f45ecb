/*
 * Event payload carrying the status defs that an event refers to.
 */
using System;
using Base.Eventus;

namespace Base.Entities.Statuses
{
    [Serializable]
    public class StatusEventData : BaseEventData
    {
        public StatusDef[] StatusDefs;
    }
}
