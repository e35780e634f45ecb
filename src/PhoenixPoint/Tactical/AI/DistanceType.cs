/*
 * Distance measured as a straight line or as a path length.
 */
namespace PhoenixPoint.Tactical.AI {
   public enum DistanceType {
      
      Line,
      
      PathLength,
   }
}
