/*
 * Ability with paired methods to subscribe to and unsubscribe from events.
 */
namespace PhoenixPoint.Tactical.Entities.Abilities {
   public interface IEventfulAbility {
      
      void SubscribeEvents();
      
      void UnsubscribeEvents();
   }
}
