/*
 * A Defineable with one serialized int whose type inherits Defineable's custom creation, so
 * reading instantiates it from its def through the repository. Init only stores the def; the
 * repository argument is ignored.
 */
using Base.Defs;
using Base.Serialization.General;
using Base.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using PhoenixPoint.Common.Core;

namespace Base.Serialization.Tests
{
    [SerializeType(InheritCustomCreateFrom = typeof(Defineable))]
    public class DefineablePig : Defineable
    {
        [SerializeMember]
        public int IntField = 66;
        public BaseDef BaseDef { get; set; }
        public DefineablePigDef DefineablePigDef => this.Def<DefineablePigDef>();

        public void Init(BaseDef def, DefRepository repo)
        {
            BaseDef = def;
        }

    }
}
