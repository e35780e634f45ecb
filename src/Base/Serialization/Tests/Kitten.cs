/*
 * A serializable type with no parameterless constructor: only Name is a serialized member, and a
 * SerializeCustomCreate factory builds each instance through the Mate constructor. Befriend
 * replaces Mate afterwards.
 */
using Base.Serialization.General;
using Base.Serialization.Tests;
using Base.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using PhoenixPoint.Common.Core;

namespace Base.Serialization.Tests
{
    [SerializeType]
    public class Kitten
    {

        [SerializeMember]
        public string Name;

        public Kitten Mate { get; private set; }

        /// <summary>
        /// The serializer calls this in place of a constructor and supplies the Mate argument.
        /// </summary>
        [SerializeCustomCreate]
        private static Kitten CreateKitten(SerializedObjectData serObj, Kitten Mate)
        {
            return new Kitten(Mate);
        }
        public Kitten(Kitten mate)
        {
            Mate = mate;
        }

        public void Befriend(Kitten mate)
        {
            Mate = mate;
        }
    }

}
