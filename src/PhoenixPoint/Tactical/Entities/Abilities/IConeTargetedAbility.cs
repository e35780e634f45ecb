using Base.Utils.Maths;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities {
   ///<summary>
   ///Interface for a <see cref="TacticalAbility"/> that has a cone-based targeting mechanism.
   ///</summary>
   internal interface IConeTargetedAbility {
      ///<summary>
      ///Gets the <see cref="Cone"/> surface used for the targeting mechanism.
      ///</summary>
      Cone GetAbilityTargetCone(Vector3 targetPosition, float spreadAngle, TacticalAbilityTarget abilityTarget);
      ///<summary>
      ///Gets the cone angle for the targeting mechanism in degrees.
      ///</summary>
      float GetConeSpreadDegrees();
   }
}
