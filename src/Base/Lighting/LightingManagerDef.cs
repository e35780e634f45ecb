/*
 * Asset holding the lighting def that LightingManager falls back to when a scene provides none.
 */
using Base.Defs;
using UnityEngine;

using PhoenixPoint.Common.Entities;
using Base.UI;

namespace Base.Lighting
{
    [CreateAssetMenu(fileName = "LightingManagerDef", menuName = "Defs/Lighting/LightingManager")]
    public class LightingManagerDef : BaseDef
    {
        public LightingSettingsDef DefaultLightingSettings;
    }
}
