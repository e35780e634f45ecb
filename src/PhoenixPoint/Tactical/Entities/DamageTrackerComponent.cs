/*
 * A component whose every hit, sphere and bounds query returns the same single DamageTracker,
 * created in Awake. A collider carrying it always resolves to a tracker.
 */
using System.Collections.Generic;
using Base.Core;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities;

public class DamageTrackerComponent : MonoBehaviour, IDamageable
{
    public DamageTracker Tracker { get; private set; }

    private void Awake()
    {
        Tracker = new DamageTracker();
    }

    public DamagebleType GetDamageableType()
    {
        return DamagebleType.Actor;
    }

    public IDamageReceiver GetDamageReceiverForHit(Vector3 origin, Vector3 direction)
    {
        return Tracker;
    }

    public IEnumerable<IDamageReceiver> GetDamageReceiversInSphere(Vector3 origin, float radius)
    {
        yield return Tracker;
    }

    public IEnumerable<IDamageReceiver> GetDamageReceiversInBounds(Bounds bounds)
    {
        yield return Tracker;
    }
}
