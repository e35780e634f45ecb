/*
 * Def asset with no fields, created from the editor menu, that TacLevelSavegame reads as its
 * definition.
 */
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.Serialization
{
    [CreateAssetMenu(fileName = "TacLevelSavegameDef", menuName = "Defs/Serialization/TacLevelSavegame")]
    public class TacLevelSavegameDef : BaseDef
    {
    }
}
