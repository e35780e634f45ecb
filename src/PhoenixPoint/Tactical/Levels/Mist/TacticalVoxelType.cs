/*
 * Voxel kinds as bit values, from Empty 0 to Goo 4; All is int.MaxValue.
 */
namespace PhoenixPoint.Tactical.Levels.Mist {
   public enum TacticalVoxelType {
      
      Empty = 0,
      
      Mist = 1,
      
      Fire = 2,
      
      Goo = 4,
      
      All = 2147483647,
   }
}
