/*
 * Where an additional effect comes from; AbilitySource is 0, the default.
 */
namespace PhoenixPoint.Tactical.Entities.Abilities {
   public enum AdditionalEffectSource {
      
      AbilitySource,
      
      ThisAbility,
      
      SelectedWeapon,
      
      ActorExecutingAbility,
   }
}
