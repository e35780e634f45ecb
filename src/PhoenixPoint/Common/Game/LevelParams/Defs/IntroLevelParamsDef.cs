/*
 * Asset holding intro-level parameters and handing them to the level system through the
 * LevelParams override.
 */
using Base.Levels;
using PhoenixPoint.Common.Levels.Params;
using UnityEngine;

namespace PhoenixPoint.Common.Game.LevelParams.Defs
{
  [CreateAssetMenu(fileName = "IntroLevelParamsDef", menuName = "Defs/Levels/Params/IntroLevelParams")]
  public class IntroLevelParamsDef : LevelParamsDef
  {
    public IntroLevelParams IntroLevelParams;

    public override ILevelParams LevelParams => IntroLevelParams;
  }
}
