/*
 * Serializable level params for the boot level, holding one string that names the game to load.
 */
using System;
using Base.Levels;

namespace PhoenixPoint.Common.Levels.Params
{
    [Serializable]
    public class BootLevelParams : ILevelParams
    {
        public string GameToLoad;
    }
}
