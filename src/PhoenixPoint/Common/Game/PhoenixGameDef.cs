/*
 * Top-level game configuration asset listing the intro and menu scenes, the game start time, the
 * game modes, tables mapping tactical and geoscape outcomes to levels, and four DLC entitlement
 * assets.
 */
using Base.Core;
using Base.Levels;
using Base.Platforms;
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Common.Game
{
  [CreateAssetMenu(fileName = "PhoenixGameDef", menuName = "Defs/Core/PhoenixGame")]
  public class PhoenixGameDef : GameDef
  {
    public LevelSceneDef IntroLevelSceneDef;
    public LevelSceneDef MenuLevelSceneDef;
    public UnityDateTime GameStartTime;
    public PhoenixPoint.Common.Levels.GameModeDef[] GameModeDefs;
    public TacticalGameOutcomeToLevelMapping[] TacticalGameOutcomeToLevelMappings;
    public GeoscapeGameOutcomeToLevelMapping[] GeoscapeGameOutcomeToLevelMappings;
    [Header("DLCs")]
    public EntitlementDef LivingWeaponsDlc;
    public EntitlementDef BloodAndTitaniumDlc;
    public EntitlementDef FesteringSkiesDlc;
    public EntitlementDef LegacyOfTheAncientsDlc;
  }
}
