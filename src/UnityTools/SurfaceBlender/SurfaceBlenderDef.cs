/*
 * An asset with a surface's shared blend settings: the texture array and waves normal pushed onto
 * materials, the physic materials indexed by control map channel, and the wet material used at or
 * above a water depth threshold.
 */
using System;
using UnityEngine;

namespace UnityTools.SurfaceBlender {
    [CreateAssetMenu(fileName = "New SurfaceBlenderDef", menuName = "Defs/Tools/Surface Blender Def")]
    public class SurfaceBlenderDef : ScriptableObject {
        public const string ASSET_NAME = "SurfaceBlenderDef";
        public Texture2DArray Array;
        public Texture2D WavesNormal;
        public PhysicMaterial[] PhysicMaterials;
        public PhysicMaterial WetPhysicMaterial;
        [HideInInspector] public TextureGroup[] SourceTexturesGroups;

        /// <summary>
        /// Returns true at the first null slot; an empty array returns false.
        /// </summary>
        public bool PhysicMaterialMissing() {
            foreach (var physicMaterial in PhysicMaterials) {
                if (physicMaterial == null)
                    return true;
            }
            return false;
        }

        public float
            WaterMaterialThreshold = 0.5f; //At a water depth of this threshold or above, the wet physic material is used
    }
}
