/*
 * Def holding the voxel-type mask and the voxel count at which the voxel consideration drops to 0.
 */
using Base.AI.Defs;
using Base.Defs;
using Base.Utils;
using PhoenixPoint.Tactical.Levels.Mist;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [CreateAssetMenu(fileName = "AICheckVoxelConsiderationDef", menuName = "Defs/AI/Considerations/AICheckVoxelConsiderationDef")]
  [DefTarget(typeof (AICheckVoxelConsideration))]
  public class AICheckVoxelConsiderationDef : AIConsiderationDef
  {
    [Base.Utils.PropertyAttributes.EnumMask]
    public TacticalVoxelType VoxelMask = TacticalVoxelType.All;
    /// <summary>
    /// Any count at or above this scores 0, and lower counts are divided by it.
    /// </summary>
    public int VoxelCountLimit = 100;
  }
}
