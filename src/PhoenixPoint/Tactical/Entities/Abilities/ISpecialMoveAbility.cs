/*
 * Special movement: raw and processed path point lists to a target, and a facing for a given
 * progress along the move.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities {
   public interface ISpecialMoveAbility {
      
      List<Vector3> GetPathPointsTo(Vector3 target);
      
      List<Vector3> GetProcessedPathPointsTo(Vector3 target);
      
      Vector3 GetFacing(Vector3 target, float progress);
   }
}
