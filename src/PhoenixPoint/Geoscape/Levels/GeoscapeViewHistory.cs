/*
 * Geoscape log entries fill a localized template with localized parameters to build their text,
 * and a timed event pairs a start and end time with a text callback.
 */
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using Newtonsoft.Json;
using System;
using System.Linq;
using UnityEngine.Serialization;

namespace PhoenixPoint.Geoscape.Levels
{
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class GeoscapeLogEntry
    {
        public LocalizedTextBind Text;
        public LocalizedTextBind[] Parameters;
        public TimeUnit EventDate;
        public bool HighPriority;

        public string GenerateMessage()
        {
            try
            {
                // If the template names {1} but there is only one parameter, String.Format throws
                // FormatException, so the plain localized template below is returned instead.
                return String.Format(this.Text.Localize(), this.Parameters.Select(p => p.Localize()).ToArray());
            }
            catch (FormatException)
            {
            }
            return this.Text.Localize();
        }
    }

    public class GeoscapeTimedEvent
    {
        public TimeUnit TimeStart;
        public TimeUnit TimeEnd;
        public Func<string> UpdateTextHandler;
    }
}
