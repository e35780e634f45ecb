/*
 * Sample types for the serializer's handling of primitives, strings, enums, collections,
 * references and callbacks. ChunkyMammal marks one field for serialization; GuineaPig, a
 * non-embedded subclass, adds one member of each primitive type with a distinctive default, plus
 * references to other GuineaPigs, a dictionary and a Piglet. Init fills the list, arrays and
 * dictionary from a start number, and the PreWrite and PostRead callbacks hook into writing and
 * reading.
 */
using System;
using System.Collections.Generic;
using Base.Defs;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Common.Core;

namespace Base.Serialization.Tests
{
    [SerializeType]

    public class ChunkyMammal
    {
        [SerializeMember]
        public int Field = 5;

        /// <summary>
        /// Has no SerializeMember attribute, unlike Field.
        /// </summary>
        public int NonSerializedThing = -42;
    }
    [SerializeType(Embedded = false, SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class GuineaPig : ChunkyMammal
    {
        [SerializeMember]
        public char ChProp { get; set; } = 'P';

        [SerializeMember]
        public byte B = 255;

        [SerializeMember]
        public sbyte SB = -127;

        [SerializeMember]
        public bool Bool = true;

        [SerializeMember]
        public short Short = -65;

        [SerializeMember]
        public ushort UShort = 678;

        [SerializeMember]
        public int Int = -345;

        [SerializeMember]
        public uint UInt = 456;

        [SerializeMember]
        public long Long = -2349832457;

        [SerializeMember]
        public ulong ULong = 9348537890;

        [SerializeMember]
        public float Float = -1.56e25f;

        [SerializeMember]
        public double Double = 3.45e-53;
      

        [SerializeMember]
        public string Name = "Charlie";

        [SerializeMember]
        public Breed Breed;

        [SerializeMember]
        public List<int> List = new List<int>();

        [SerializeMember]
        public GuineaPig Other;

        [SerializeMember]
        public GuineaPig Enemy;

        /// <summary>
        /// Declares null as the default value, since Dict stays null until Init.
        /// </summary>
        [SerializeMember(DefaultValue = null)]
        public Dictionary<string, string> Dict;

        [SerializeMember]
        public Piglet Junior;

        /// <summary>
        /// Example with start 3: List gets 3 to 12, IntArr gets 6 to 15, and TwoDimArr[2, 4] is 24.
        /// List is appended to, so a second call leaves 20 entries.
        /// </summary>
        public void Init(int start)
        {
            Breed = Breed.BulgarianWhite;

            IntArr = new int[10];

            TwoDimArr = new int[10, 5];
            for (int i = 0; i < 10; i++)
            {
                List.Add(start + i);
                IntArr[i] = 2 * start + i;
                for (int j = 0; j < 5; j++)
                {
                    TwoDimArr[i, j] = i * 10 + j;
                }
            }
            Dict = new Dictionary<string, string>()
            {
                { "1", "One" },
                { "2", "Two" }
            };

            Junior = new Piglet()
            {
                I = 5,
                J = 6
            };
        }

        [SerializeCallback(Kind = SerializationCallback.PreWrite)]
        private void PreWrite()
        {
        }


        /// <summary>
        /// Called after reading with the serialized data; reads Name, the Piglet under "Junion" and
        /// "Junior", Other and Enemy into locals.
        /// </summary>
        [SerializeCallback(Kind = SerializationCallback.PostRead)]
        private void PostRead(SerializedObjectData obj)
        {
            string name;
            obj.ReadMember(out name, "Name");

            Piglet piglet;
            obj.ReadMember<Piglet>(out piglet, "Junion", "Junior");

            GuineaPig other;
            obj.ReadMember(out other, "Other");

            GuineaPig enemy;
            obj.ReadMember(out enemy, "Enemy");
        }

        /// <summary>
        /// These carry no SerializeMember attribute; whether they are written follows the
        /// class-level SerializeMembersByDefault setting.
        /// </summary>
        public int[] IntArr;
        public int[,] TwoDimArr;
        public DefineablePig DefineablePig;
    }
}
