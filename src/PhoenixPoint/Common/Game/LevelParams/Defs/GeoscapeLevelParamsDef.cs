/*
 * Asset holding geoscape game parameters and handing them to the level system through the
 * LevelParams override.
 */
using Base.Levels;
using PhoenixPoint.Common.Levels.Params;
using UnityEngine;

namespace PhoenixPoint.Common.Game.LevelParams.Defs
{
  [CreateAssetMenu(fileName = "GeoscapeLevelParamsDef", menuName = "Defs/Levels/Params/GeoscapeLevelParams")]
  public class GeoscapeLevelParamsDef : LevelParamsDef
  {
    public GeoscapeGameParams GeoscapeGameParams;

    public override ILevelParams LevelParams => GeoscapeGameParams;
  }
}
