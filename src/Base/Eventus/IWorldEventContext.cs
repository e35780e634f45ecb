/*
 * Context interface that gives an event a target Transform and a target world position.
 */
using UnityEngine;

namespace Base.Eventus
{
    public interface IWorldEventContext
    {
        Transform TargetTransform { get; }
        Vector3 TargetPosition { get; }
    }
}
