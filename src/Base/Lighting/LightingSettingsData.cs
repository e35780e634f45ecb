/*
 * Serialized pair of scene lighting values and a lights prefab, which LightingSettingsDef applies.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Base.Lighting
{
    [Serializable]
    public class LightingSettingsData
    {
        public SceneLightingDef SceneLighting;
        public GameObject LightsPrefab;
    }
}
