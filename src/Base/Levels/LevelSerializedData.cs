/*
 * Savegame entry holding the objects that the level's ISavegameProvider writes and later reads
 * back.
 */
using System.Collections.Generic;
using Base.Serialization.General;

namespace Base.Levels
{
    [ SerializeType( Embedded = false ) ]
    public
    class LevelSerializedData
    {
        [ SerializeMember ]
        public List<object> Objects;
    }
}
