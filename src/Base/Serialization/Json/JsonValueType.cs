/*
 * Kinds of JSON value. Invalid is the zero default.
 */
using System;
using Base.Utils;

namespace Base.Serialization.Json
{
    public enum JsonValueType
    {
        Invalid,
        Object,
        Array,
        String,
        Number,
        Bool,
        Null
    }
}
