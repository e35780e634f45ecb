/*
 * Interfaces for named save sections. Readers yield NextUpdate steps while filling a by-reference
 * object sequence within a time slice. Writers supply their contents and get a written callback.
 */
using System.Collections;
using System.Collections.Generic;
using Base.Core;
using UnityEngine.UI;

namespace Base.Serialization.General
{
    public interface IReadSection
    {
        string GetName();

        IEnumerator<NextUpdate> ReadObjects(Utils.ByRef<IEnumerable<object>> objects, Utils.TimeSlice slice);
    }

    public interface IWriteSection
    {
        string GetName();

        IEnumerable<object> GetContentsToWrite();

        void ContentsWritten();
    }
}
