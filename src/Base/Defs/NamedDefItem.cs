/*
 * Serializable struct that binds a string name to a BaseDef reference.
 */
using System;
using Base.AI.Defs;
using Base.Core;
using UnityEngine;

namespace Base.Defs
{
    [Serializable]
    public struct NamedDefItem
    {
        public string Name;
        public BaseDef Def;
    }
}
