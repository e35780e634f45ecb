/*
 * Damageable target that reports its kind and resolves receivers for a hit ray, a sphere or a
 * bounds box; the sphere and bounds forms can return several receivers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities {
   public interface IDamageable {
      
      DamagebleType GetDamageableType();
      
      IDamageReceiver GetDamageReceiverForHit(Vector3 origin, Vector3 direction);
      
      IEnumerable<IDamageReceiver> GetDamageReceiversInSphere(Vector3 origin, float radius);
      
      IEnumerable<IDamageReceiver> GetDamageReceiversInBounds(Bounds bounds);
   }
}
