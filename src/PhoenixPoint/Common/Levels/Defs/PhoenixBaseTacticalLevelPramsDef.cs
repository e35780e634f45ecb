/*
 * Adds no members to TacticalLevelParamsDef; it only gives these level params their own asset type
 * and creation menu entry.
 */
using Base.Defs;
using PhoenixPoint.Common.Game.LevelParams.Defs;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Defs
{
    [CreateAssetMenu(menuName = "Defs/Levels/Params/PhoenixBaseTacticalLevelPramsDef",  fileName = "PhoenixBaseTacticalLevelPramsDef")]
    public class PhoenixBaseTacticalLevelPramsDef : TacticalLevelParamsDef
    {
    }
}
