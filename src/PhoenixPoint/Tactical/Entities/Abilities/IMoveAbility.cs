/*
 * Movement ability contract: target data, an enabled check, action point cost figures and zone
 * range normalization.
 */
using Base.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using System.Collections.Generic;

namespace PhoenixPoint.Tactical.Entities.Abilities {
   public interface IMoveAbility {
      
      /// <summary>
      /// These null defaults apply only when the call goes through IMoveAbility; an implementing
      /// class may declare different defaults.
      /// </summary>
      IEnumerable<MoveAbilityTargetData> GetTargetsData(TacticalPathRequest pathRequest = null);
      
      bool IsEnabled(IAbilityDisabledStatesFilter filter = null);
      float MaxActionPointCost {
         get;
      }
      float DistanceToAPFactor {
         get;
      }
      
      float GetNormalizedZoneRange(float inputNormalizedZoneRange);
   }
}
