/*
 * Asset holding menu-level parameters and handing them to the level system through the LevelParams
 * override.
 */
using Base.Levels;
using PhoenixPoint.Common.Levels.Params;
using UnityEngine;

namespace PhoenixPoint.Common.Game.LevelParams.Defs
{
  [CreateAssetMenu(fileName = "MenuLevelParamsDef", menuName = "Defs/Levels/Params/MenuLevelParams")]
  public class MenuLevelParamsDef : LevelParamsDef
  {
    public MenuLevelParams MenuLevelParams;

    public override ILevelParams LevelParams => MenuLevelParams;
  }
}
