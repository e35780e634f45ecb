/*
 * Turn-based object with a turn number and start and end hooks.
 */
namespace PhoenixPoint.Tactical.Entities {
   public interface ITurnBased {
      int TurnNumber {
         get;
      }

      void StartTurn();

      void EndTurn();
   }
}
