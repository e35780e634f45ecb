/*
 * Damageable object that adds toughness and flammability, with damage applied over a radius or
 * along a direction, each with a force.
 */
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Destruction {
   public interface IDamagableObject : IDamageable {
      
      float GetToughness();
      
      float GetFlammability();
      
      void ApplyDamage(Vector3 origin, float radius, float force);
      
      void ApplyDamage(Vector3 origin, Vector3 direction, float force);
   }
}
