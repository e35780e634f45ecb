/*
 * Asset holding tactical game parameters and handing them to the level system through the
 * LevelParams override.
 */
using Base.Levels;
using PhoenixPoint.Common.Levels.Params;
using UnityEngine;

namespace PhoenixPoint.Common.Game.LevelParams.Defs
{
  [CreateAssetMenu(fileName = "TacticalLevelParamsDef", menuName = "Defs/Levels/Params/TacticalLevelParams")]
  public class TacticalLevelParamsDef : LevelParamsDef
  {
    public TacticalGameParams TacticalGameParams;

    public override ILevelParams LevelParams => TacticalGameParams;
  }
}
