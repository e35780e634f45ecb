/*
 * Identifies one started game by a random GUID string plus the index it was started with; a value
 * whose GUID string is null or empty, like Invalid or the struct default, reports IsValid false.
 */
using Base.Serialization.General;

namespace Base.Serialization
{
    [SerializeType]
    public struct PPGameId
    {
        [SerializeMember]
        public int GameStartedIndex { get; private set; }

        [SerializeMember] 
        private string _guidString;

        /// <summary>
        /// Empty GUID string, so IsValid is false and ToString returns "&lt;Invalid&gt;".
        /// </summary>
        public static PPGameId Invalid = new PPGameId() {_guidString = string.Empty};

        public bool IsValid => !string.IsNullOrEmpty(_guidString);

        public static PPGameId CreateNew(int index)
        {
            return new PPGameId()
            {
                _guidString = System.Guid.NewGuid().ToString(),
                GameStartedIndex = index,
            };
        }

        public override string ToString()
        {
            return IsValid ? _guidString : "<Invalid>";
        }
    }
}
