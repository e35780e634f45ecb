/*
 * Serializable pairing of a Unity Sprite with an array of AI action definitions.
 */
using System;
using Base.AI.Defs;
using UnityEngine;

namespace Base.Core
{
    [Serializable]
    public struct SpriteAIActionsPair
    {
        public Sprite Sprite;
        public AIActionDef[] Actions;
    }
}
