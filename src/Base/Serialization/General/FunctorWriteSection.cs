using System;
using System.Collections.Generic;

namespace Base.Serialization.General
{
    /// <summary>
    /// A section to write whose name and contents come from delegates, with an optional call once
    /// its contents are written.
    /// </summary>
    public class FunctorWriteSection : IWriteSection
    {
        public delegate IEnumerable<object> ContentsToWriteDelegate();
        public delegate void ContentsWrittenDelegate();

        private readonly Func<string> _name;
        private readonly ContentsToWriteDelegate _contentsToWrite;
        private readonly ContentsWrittenDelegate _contentsWritten;

        public FunctorWriteSection(Func<string> name, ContentsToWriteDelegate contentsToWrite, ContentsWrittenDelegate contentsWritten = null)
        {
            _name = name;
            _contentsToWrite = contentsToWrite;
            _contentsWritten = contentsWritten;
        }

        public string GetName() => _name();

        public IEnumerable<object> GetContentsToWrite() => _contentsToWrite();

        public void ContentsWritten() => _contentsWritten?.Invoke();
    }
}
