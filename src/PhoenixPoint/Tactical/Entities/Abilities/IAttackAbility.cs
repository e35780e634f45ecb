/*
 * Attack ability exposing a silent flag and the target it picks for a given actor and attack type.
 */
namespace PhoenixPoint.Tactical.Entities.Abilities {
   public interface IAttackAbility {
      bool IsSilent {
         get;
      }

      TacticalAbilityTarget GetAttackActorTarget(TacticalActorBase actor, AttackType attackType);
   }
}
