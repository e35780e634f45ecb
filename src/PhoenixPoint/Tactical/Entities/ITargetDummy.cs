/*
 * Target dummy that can be deactivated, lists aim points and damage trackers, finds the tracker
 * for a receiver, and resets trackers, optionally with all stats.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities {
   public interface ITargetDummy {
      bool IsActive {
         get;
      }
      
      void Deactivate();

      IEnumerable<Transform> GetAimPoints();
      
      IEnumerable<DamageTracker> GetAllTrackers();
      
      DamageTracker GetTracker(IDamageReceiver receiver);

      void ResetDamageTrackers(bool resetAllStats);
   }
}
