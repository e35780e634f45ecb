/*
 * Sample enum and an embedded serializable struct whose two int members are marked for
 * serialization.
 */
using Base.Serialization.General;
using Base.Utils;

namespace Base.Serialization.Tests
{
    public enum Breed
    {
        GuineaHog,
        BulgarianWhite
    }

    [SerializeType(Embedded = true)]
    public struct Piglet
    {
        [SerializeMember]
        public int I;
        [SerializeMember]
        public int J;
    }
}
