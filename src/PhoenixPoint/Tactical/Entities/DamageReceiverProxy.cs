/*
 * Presents a single damage receiver as an IDamageable. Every hit, sphere or bounds query returns
 * that receiver regardless of the geometry passed in, and the type is always reported as Actor.
 */
using System.Collections.Generic;
using Base;
using Base.Core;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities;

public class DamageReceiverProxy : IDamageable
{
    private IDamageReceiver _agent;

    public DamageReceiverProxy(IDamageReceiver agent)
    {
        _agent = agent;
    }

    public void SetAgent(IDamageReceiver agent)
    {
        this._agent = agent;
    }

    public bool HasAgent => _agent != null;

    public bool IsProxyTo(IDamageable agent)
    {
        // The casts force a reference comparison between two different interface types.
        return (object)agent == (object)this._agent;
    }

    public DamagebleType GetDamageableType()
    {
        return DamagebleType.Actor;
    }

    /// <summary>
    /// Returns the agent, which may be null after construction or SetAgent with null. HasAgent
    /// reports that case.
    /// </summary>
    public IDamageReceiver GetDamageReceiverForHit(Vector3 origin, Vector3 direction)
    {
        return this._agent;
    }

    public IEnumerable<IDamageReceiver> GetDamageReceiversInSphere(Vector3 origin, float radius)
    {
        return Global.Enumerate<IDamageReceiver>(this._agent);
    }

    public IEnumerable<IDamageReceiver> GetDamageReceiversInBounds(Bounds bounds)
    {
        return Global.Enumerate<IDamageReceiver>(this._agent);
    }
}
