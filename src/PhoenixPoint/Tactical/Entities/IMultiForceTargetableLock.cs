/*
 * Disposable lock to which groups of tactical actors are added.
 */
using System.Collections.Generic;

namespace PhoenixPoint.Tactical.Entities {
   public interface IMultiForceTargetableLock : System.IDisposable {
      
      void Add(IEnumerable<TacticalActorBase> actors);
   }
}
