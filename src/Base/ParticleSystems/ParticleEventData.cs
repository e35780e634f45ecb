/*
 * Serializable event payload for particle effects: the prefabs to use, the handler def, whether to
 * create or destroy them, and options for attaching, offset and rotation.
 */
using Base.Eventus;
using PhoenixPoint.Common.Entities;
using System;
using UnityEngine;

namespace Base.ParticleSystems
{
    [Serializable]
    public class ParticleEventData : BaseEventData
    {
        // Particle prefabs
        public GameObject[] ParticlePrefabs;

        // Particle event handler
        public ParticleEventHandlerDef ParticleEventHandler;

        [Tooltip("If true, particle object will be created.\nIf false, will be destroyed.")]
        public bool Instantiate = true;

        public bool AttachToTarget;
        public Vector3 PositionOffset;
        public bool UseParentRotation;
    }
}
