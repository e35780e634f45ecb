/*
 * Holds the outcome of a surface query: the chosen physic material and the control map's alpha,
 * read as water depth.
 */
using System;
using UnityEngine;

namespace UnityTools.SurfaceBlender {
    [Serializable]
    public class SurfaceBlenderComponentResult {

        [SerializeField] public PhysicMaterial PhysicMaterial;
        [SerializeField] public float WaterDepth;

    }
}
