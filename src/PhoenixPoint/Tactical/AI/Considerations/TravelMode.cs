/*
 * Distance mode with two choices: MinDistance (0) and MaxDistance (1).
 */
namespace PhoenixPoint.Tactical.AI.Considerations {
   public enum TravelMode {
      
      MinDistance,
      
      MaxDistance,
   }
}
