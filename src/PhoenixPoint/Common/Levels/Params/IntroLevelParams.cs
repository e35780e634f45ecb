/*
 * Serializable level params type with no fields, carrying no data beyond its type.
 */
using System;
using Base.Levels;

namespace PhoenixPoint.Common.Levels.Params
{
    [Serializable]
    public class IntroLevelParams : ILevelParams
    {

    }
}
