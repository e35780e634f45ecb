/*
 * Ability that yields movement positions for an objective.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities {
   public interface IObjectiveAbility {
      
      IEnumerable<Vector3> GetObjectiveMovementPositions();
   }
}
