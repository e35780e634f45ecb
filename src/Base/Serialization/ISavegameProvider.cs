/*
 * Provider that hands out objects for saving and takes deserialized objects back.
 */
using System.Collections.Generic;
using Base.Core;

namespace Base.Serialization
{
    public interface ISavegameProvider
    {
        IEnumerable<object> GetObjectsToWrite();

        void SetReadObjects(IEnumerable<object> deserialized);
    }
}
