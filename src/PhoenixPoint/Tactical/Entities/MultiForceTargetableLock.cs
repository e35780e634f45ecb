using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    /// <summary>
    /// Forces a group of actors to be targetable until Dispose is called, so it fits a using block.
    /// </summary>
    public class MultiForceTargetableLock : IMultiForceTargetableLock, IDisposable
    {
        private readonly List<TacticalActorBase> _lockedActors = new List<TacticalActorBase>();

        public MultiForceTargetableLock()
        {
        }

        public MultiForceTargetableLock(IEnumerable<TacticalActorBase> actors)
        {
            Add(actors);
        }

        /// <summary>
        /// Skips actors without perception, without an addons manager, not interactable or not in
        /// play. Only accepted actors are remembered and later cleared. Add may be called several
        /// times, and an actor passed twice is stored twice.
        /// </summary>
        public void Add(IEnumerable<TacticalActorBase> actors)
        {
            var needSync = false;
            foreach (var actor in actors)
            {
                if (!actor.TacticalPerceptionBase || actor.AddonsManager == null || !actor.Interactable || !actor.InPlay)
                    continue;

                // If any request reports a change, Physics.SyncTransforms runs once at the end, so
                // physics queries see updated transforms immediately.
                needSync |= actor.TacticalPerceptionBase.RequestForceTargetable();
                _lockedActors.Add(actor);
            }

            if (needSync)
                Physics.SyncTransforms();
        }

        /// <summary>
        /// Clears the forced targetable state on each remembered actor, then forgets them all. A
        /// second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            foreach (var actor in _lockedActors)
            {
                actor.TacticalPerceptionBase.ClearForceTargetable();
            }

            _lockedActors.Clear();
        }
    }
}
