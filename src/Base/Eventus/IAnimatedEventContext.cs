/*
 * Context interface that exposes the Unity Animator an event works with.
 */
using UnityEngine;
using Base.Entities.Abilities;

namespace Base.Eventus
{
    public interface IAnimatedEventContext
    {
        Animator Animator { get; }
    }
}
