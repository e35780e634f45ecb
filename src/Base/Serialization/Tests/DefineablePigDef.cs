/*
 * Empty def type that inherits BaseDef's custom creation, paired with DefineablePig in this
 * namespace.
 */
using System;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using Base.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using PhoenixPoint.Common.Core;
using Object = UnityEngine.Object;

namespace Base.Serialization.Tests
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class DefineablePigDef : BaseDef
    {
    }
}
