/*
 * Holds the savegame version and the time budget of each serialization step.
 */
using UnityEngine;

namespace Base.Serialization
{
    public class SerializationComponentDef : Defs.BaseDef
    {
        public int SavegameVersion;
        public float SerializeTimeSlice = 0.01f;
    }
}
