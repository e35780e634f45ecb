/*
 * Enumerations for serialization callbacks, which members get serialized, and per-member serialize
 * modes.
 */
using System;
using Base.Serialization.General;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Base.Serialization.General
{
    public enum SerializationCallback
    {
        /// <summary>
        /// Invalid is 0, so an unset callback reads as Invalid.
        /// </summary>
        Invalid,
        PreWrite,
        PostRead,
        ShouldSerializeMember
    }

    public enum SerializeMembersType
    {
        SerializeMarked,
        SerializeOwn,
        SerializeAll
    }

    public enum SerializeMode
    {
        DoNotSerialize,
        WriteOnly,
        ReadWrite,
        /// <summary>
        /// DontSerialize is an alias that shares DoNotSerialize's value of 0.
        /// </summary>
        DontSerialize = DoNotSerialize
    }
}
