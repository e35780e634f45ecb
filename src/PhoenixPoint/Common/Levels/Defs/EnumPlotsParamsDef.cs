/*
 * Asset def that stores one EnumPlotsParams value and hands it out, unchanged, as the level params
 * of its base def.
 */
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.Game.LevelParams.Defs;
using UnityEngine;
using Base.Levels;

namespace PhoenixPoint.Common.Levels.Defs
{
    [CreateAssetMenu(menuName = "Defs/Levels/Params/EnumPlotsParams", fileName = "EnumPlotsParamsDef")]
    public class EnumPlotsParamsDef : LevelParamsDef
    {
        public EnumPlotsParams EnumPlotsParams;

        public override ILevelParams LevelParams => EnumPlotsParams;
    }
}
