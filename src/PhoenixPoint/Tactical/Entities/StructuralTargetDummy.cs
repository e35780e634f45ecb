/*
 * Serves as the target dummy for a structural target. It makes a child object at the structure's
 * origin carrying one DamageTrackerComponent whose tracker takes the structure as prototype, and
 * it answers every tracker request with that single tracker. It always reports itself active, and
 * its dispose, collider and deactivate methods do nothing.
 */
using System.Collections.Generic;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    public class StructuralTargetDummy : ITargetDummy
    {

        private GameObject _dummyObject;
        private DamageTrackerComponent _actorTrackerComponent;

        public StructuralTarget Structure { get; private set; }

        public bool IsActive => true;

        public StructuralTargetDummy(StructuralTarget structure)
        {
            Structure = structure;

            _dummyObject = new GameObject("TargetDummy");
            _dummyObject.transform.SetParent(Structure.transform);
            _dummyObject.transform.localPosition = Vector3.zero;

            _actorTrackerComponent = _dummyObject.AddComponent<DamageTrackerComponent>();
            _actorTrackerComponent.Tracker.SetPrototype(Structure);
        }

        public virtual void Dispose()
		{
        }

        public void ResetDamageTrackers(bool resetAllStats)
        {
            _actorTrackerComponent.Tracker.ResetTracking(resetAllStats);
        }

        /// <summary>
        /// Aim points come straight from the structure, not from the dummy object.
        /// </summary>
        public IEnumerable<Transform> GetAimPoints()
        {
            return Structure.GetAimPoints();
        }

        public DamageTracker GetTracker(IDamageReceiver damageReceiver)
        {
            // The receiver's actor is fetched but ignored, so every receiver gets the same
            // tracker.
            damageReceiver.GetActor();
            return _actorTrackerComponent.Tracker;
        }

        public IEnumerable<DamageTracker> GetAllTrackers()
        {
            yield return _actorTrackerComponent.Tracker;
        }

        public void ActivateColliders()
        {
        }

        public void Deactivate()
        {
        }
    }
}
