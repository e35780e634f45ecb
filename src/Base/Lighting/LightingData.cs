/*
 * Snapshots Unity's global RenderSettings into a serializable object and writes the snapshot back.
 * SceneLightingData copies each setting field by field and stores the sun light by name, finding
 * it again when the settings are applied. SceneLightingDef is a def asset that holds one such
 * snapshot, filled from the current engine settings when the asset is enabled without data.
 */
using System;
using Base.Defs;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;

namespace Base.Lighting
{
    [Serializable]
    public class SceneLightingData
    {
        public float haloStrength;
        public int defaultReflectionResolution;
        public DefaultReflectionMode defaultReflectionMode;
        public int reflectionBounces;
        public float reflectionIntensity;
        /// <summary>
        /// The sun is kept as a GameObject name rather than a Light reference; it is null when
        /// RenderSettings has no sun.
        /// </summary>
        public string sunLightName;

        public Material skybox;
        public Color subtractiveShadowColor;
        public Color ambientLight;

        public float ambientIntensity;

        /// <summary>
        /// ColorUsage(true, true) makes the inspector picker show alpha and allow HDR values for
        /// these ambient colours.
        /// </summary>
        [ColorUsage(true, true)]
        public Color ambientGroundColor;

        [ColorUsage(true, true)]
        public Color ambientEquatorColor;

        [ColorUsage(true, true)]
        public Color ambientSkyColor;

        public AmbientMode ambientMode;

        public float fogDensity;
        public Color fogColor;
        public FogMode fogMode;
        public float fogEndDistance;
        public float fogStartDistance;
        public bool fog;
        public float ambientSkyboxAmount;
        public Cubemap customReflection;

        public float flareStrength;
        public float flareFadeSpeed;


        public void LoadFromEngine()
        {
            haloStrength = RenderSettings.haloStrength;
            defaultReflectionResolution = RenderSettings.defaultReflectionResolution;
            defaultReflectionMode = RenderSettings.defaultReflectionMode;
            reflectionBounces = RenderSettings.reflectionBounces;
            reflectionIntensity = RenderSettings.reflectionIntensity;
            
            sunLightName = RenderSettings.sun?.name;

            skybox = RenderSettings.skybox;
            subtractiveShadowColor = RenderSettings.subtractiveShadowColor;
            ambientLight = RenderSettings.ambientLight;

            ambientIntensity = RenderSettings.ambientIntensity;

            ambientGroundColor = RenderSettings.ambientGroundColor;
            ambientEquatorColor = RenderSettings.ambientEquatorColor;
            ambientSkyColor = RenderSettings.ambientSkyColor;

            ambientMode = RenderSettings.ambientMode;
            fogDensity = RenderSettings.fogDensity;
            fogColor = RenderSettings.fogColor;
            fogMode = RenderSettings.fogMode;
            fogEndDistance = RenderSettings.fogEndDistance;
            fogStartDistance = RenderSettings.fogStartDistance;
            fog = RenderSettings.fog;
            customReflection = RenderSettings.customReflection;

            flareStrength = RenderSettings.flareStrength;
            flareFadeSpeed = RenderSettings.flareFadeSpeed;
        }

        /// <summary>
        /// With a null lightRoot the sun is found by name anywhere in the scene; otherwise only
        /// under lightRoot. If no object matches, RenderSettings.sun is set to null.
        /// </summary>
        public void SetToEngine(Transform lightRoot)
        {
            RenderSettings.haloStrength = this.haloStrength;
            RenderSettings.defaultReflectionResolution = this.defaultReflectionResolution;
            RenderSettings.defaultReflectionMode = this.defaultReflectionMode;
            RenderSettings.reflectionBounces = this.reflectionBounces;
            RenderSettings.reflectionIntensity = this.reflectionIntensity;
            RenderSettings.sun = lightRoot == null
                ? GameObject.Find(sunLightName)?.GetComponent<Light>()
                : UnityUtil.FindTransformInChildren(lightRoot, sunLightName)?.GetComponent<Light>();
            RenderSettings.skybox = skybox;
            RenderSettings.subtractiveShadowColor = subtractiveShadowColor;
            RenderSettings.ambientLight = ambientLight;

            RenderSettings.ambientIntensity = ambientIntensity;

            RenderSettings.ambientGroundColor = ambientGroundColor;
            RenderSettings.ambientEquatorColor = ambientEquatorColor;
            RenderSettings.ambientSkyColor = ambientSkyColor;

            RenderSettings.ambientMode = ambientMode;
            RenderSettings.fogDensity = fogDensity;
            RenderSettings.fogColor = fogColor;
            RenderSettings.fogMode = fogMode;
            RenderSettings.fogEndDistance = fogEndDistance;
            RenderSettings.fogStartDistance = fogStartDistance;
            RenderSettings.fog = fog;
            RenderSettings.customReflection = customReflection;

            RenderSettings.flareStrength = flareStrength;
            RenderSettings.flareFadeSpeed = flareFadeSpeed;

            // Asks Unity to update its environment lighting so the new skybox and ambient values
            // take effect.
            DynamicGI.UpdateEnvironment();
        }
    }

    [CreateAssetMenu(fileName = "SceneLightingDef", menuName = "Defs/Lighting/SceneLighting")]
    public class SceneLightingDef : BaseDef
    {
        public SceneLightingData LightingData;

        /// <summary>
        /// Data is filled from the engine only when none exists, so an asset's saved settings are
        /// not overwritten when it loads.
        /// </summary>
        private void OnEnable()
        {
            base.OnEnable();

            if (LightingData == null)
            {
                LightingData = new SceneLightingData();
                LightingData.LoadFromEngine();
            }
        }
    }
}
