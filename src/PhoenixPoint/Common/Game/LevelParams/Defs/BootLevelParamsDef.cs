/*
 * Asset holding boot-level parameters and handing them to the level system through the LevelParams
 * override.
 */
using Base.Levels;
using PhoenixPoint.Common.Levels.Params;
using UnityEngine;

namespace PhoenixPoint.Common.Game.LevelParams.Defs
{
  [CreateAssetMenu(fileName = "BootLevelParamsDef", menuName = "Defs/Levels/Params/BootLevelParams")]
  public class BootLevelParamsDef : LevelParamsDef
  {
    public BootLevelParams BootLevelParams;

    public override ILevelParams LevelParams => BootLevelParams;
  }
}
