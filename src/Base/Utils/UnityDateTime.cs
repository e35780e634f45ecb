/*
 * A serializable DateTime holder. The value is kept in an invariant-culture string field that
 * Unity can serialize and is parsed back after loading. Implicit conversions let it be used
 * wherever a DateTime is expected.
 */
using System;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Utils {
    [Serializable]
    [SerializeType(Embedded = true)]
    public class UnityDateTime : ISerializationCallbackReceiver {
        [SerializeMember] [HideInInspector]
        public DateTime dateTime;

        [SerializeField] [HideInInspector] private string _dateTime;

        public string StringDateTime => dateTime.ToString("dd_MM_yyyy");

        public string DisplayDateTime => dateTime.ToString("dd/MM/yyyy - HH:mm");
        
        public string DisplayDateTimeShort => dateTime.ToString("dd/MM/yyyy");
        
        public static implicit operator DateTime(UnityDateTime udt) {
            // Converting a null UnityDateTime here throws NullReferenceException.
            return udt.dateTime;
        }

        public static implicit operator UnityDateTime(DateTime dt) {
            return new UnityDateTime {
                dateTime = dt
            };
        }

        public void OnAfterDeserialize() {
            // A missing or unparsable string leaves dateTime at DateTime.MinValue, because
            // TryParse sets that value on failure.
            DateTime.TryParse(_dateTime, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateTime);
        }

        public void OnBeforeSerialize() {
            // The invariant "G" pattern keeps whole seconds only, so any fraction of a second is
            // lost on a round trip.
            _dateTime = dateTime.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
        }

        public TimeSpan ToTimeSpan() {
            // Treats the absolute tick count since year 1 as a duration.
            return new TimeSpan(dateTime.Ticks);
        }
    }
}
