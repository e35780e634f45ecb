/*
 * Def base whose subclasses supply a level's ILevelParams.
 */
using Base.Defs;
using UnityEngine;

namespace Base.Levels
{
    public
    abstract class LevelParamsDef : BaseDef
    {
        public abstract ILevelParams LevelParams { get; }
    }
}
