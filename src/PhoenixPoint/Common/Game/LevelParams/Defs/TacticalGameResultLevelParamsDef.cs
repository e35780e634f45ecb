/*
 * Asset holding a tactical game result and handing it to the level system as level parameters
 * through the LevelParams override.
 */
using Base.Levels;
using PhoenixPoint.Common.Levels.Params;
using UnityEngine;

namespace PhoenixPoint.Common.Game.LevelParams.Defs
{
  [CreateAssetMenu(fileName = "TacticalGameResultLevelParamsDef", menuName = "Defs/Levels/Params/TacticalGameResultLevelParams")]
  public class TacticalGameResultLevelParamsDef : LevelParamsDef
  {
    public TacticalGameResult TacticalGameResult;

    public override ILevelParams LevelParams => TacticalGameResult;
  }
}
