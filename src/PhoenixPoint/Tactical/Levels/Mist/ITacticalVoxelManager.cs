/*
 * Marked SerializeType; a turn-based voxel manager with spawn, despawn and stack hooks.
 */
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities;

namespace PhoenixPoint.Tactical.Levels.Mist {
   [SerializeType]
   public interface ITacticalVoxelManager : ITurnBased {
      
      void OnSpawn();
      
      void OnDespawn();
      
      void OnStack();
   }
}
