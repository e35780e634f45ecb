/*
 * A Unity component that forwards every damage query to another IDamageable set through SetAgent.
 * This lets a separate GameObject answer hits on the agent's behalf.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities;

public class DamageProxy : MonoBehaviour, IDamageable
{
    /// <summary>
    /// Every query below dereferences Agent, so SetAgent has to be called before any hit is
    /// resolved.
    /// </summary>
    public IDamageable Agent { get; private set; }

    public void SetAgent(IDamageable agent)
    {
        this.Agent = agent;
    }

    public bool IsProxyTo(IDamageable agent)
    {
        // Both operands are interface-typed, so == compares references.
        return agent == this.Agent;
    }

    public DamagebleType GetDamageableType()
    {
        return this.Agent.GetDamageableType();
    }

    public IDamageReceiver GetDamageReceiverForHit(Vector3 origin, Vector3 direction)
    {
        return this.Agent.GetDamageReceiverForHit(origin, direction);
    }

    public IEnumerable<IDamageReceiver> GetDamageReceiversInSphere(Vector3 origin, float radius)
    {
        return this.Agent.GetDamageReceiversInSphere(origin, radius);
    }

    public IEnumerable<IDamageReceiver> GetDamageReceiversInBounds(Bounds bounds)
    {
        return this.Agent.GetDamageReceiversInBounds(bounds);
    }
}
