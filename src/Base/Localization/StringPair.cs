/*
 * Serializable pair of a string key and a string value.
 */
using System;
using Base.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Base.Localization
{
    [Serializable]
    public struct StringPair
    {
        public string Key;
        public string Value;
    }
}
