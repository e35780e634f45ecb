/*
 * Serializable nav mesh scene data: a uint Crc32 field and format version 4.
 */
using System;
using Base.Build;

namespace Base.Levels.Nav
{
    [Serializable]
    public class NavMeshSceneData : SceneData
    {
        public const int FormatVersion = 4;
        public uint Crc32;
    }
}
