/*
 * Scores a target actor against mist: 0 with no target actor or when its voxel matches the def
 * mask, and otherwise a linear falloff by the faction's ground-level mist voxel count.
 */
using Base.AI;
using Base.Defs;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  public class AICheckVoxelConsideration : AIConsideration
  {
    private new AICheckVoxelConsiderationDef Def => (AICheckVoxelConsiderationDef) this.BaseDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalActor tacticalActor = (TacticalActor) actor;
      TacAITarget tacAitarget = (TacAITarget) target;
      if ((Object) tacAitarget.Actor == (Object) null)
        return 0.0f;
      // The voxel type and the mask are ANDed as bit flags, so a match on any shared flag rules
      // the target out.
      if (((int) tacticalActor.TacticalLevel.VoxelMatrix.GetVoxel(tacAitarget.Actor.Pos).GetVoxelType() & (int) this.Def.VoxelMask) != 0)
        return 0.0f;
      int mistVoxelCountOnGroundLevel = tacticalActor.TacticalFaction.AIBlackboard.GetMistVoxelCountOnGroundLevel();
      if (mistVoxelCountOnGroundLevel >= this.Def.VoxelCountLimit)
        return 0.0f;
      // For example, 25 voxels with the default limit of 100 gives 1 - 25/100 = 0.75; the check
      // above keeps the result above 0.
      return Mathf.Clamp(1f - (float) mistVoxelCountOnGroundLevel / (float) this.Def.VoxelCountLimit, 0.0f, 1f);
    }
  }
}
