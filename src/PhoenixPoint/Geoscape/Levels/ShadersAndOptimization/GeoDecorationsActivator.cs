using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.ShadersAndOptimization;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels.ShadersAndOptimization
{
    /// <summary>
    /// Should attached to geoscape gameobject, that is loaded during level bootstrap.
    /// The reason for is that we want to instantiate additional decorations only if Graphics quality settings are set to Very High, but
    /// in a way that will not affect other prefabs. As this is a separate prefab, Instantiate it only if conditions are met.
    /// Note : If you have special geoscape decoration prefab, you may want to subscribe to Geoscape load event and instantiate things on your own.
    /// </summary>
    public class GeoDecorationsActivator : CommonDecorationsActivator
    {
        public GameObject NebulaDecorationPrefab;
        private GameObject _nebulaDecorations;

        protected override void OnGameLoaded(OptionsManager.GraphicsQualityPreset newSettings)
        {
            // Decorations are created only at the highest shader quality. Any lower quality
            // removes an instance that already exists.
            if (newSettings.ShaderQuality == Base.ShaderControls.ShaderQuality.High)
            {
                var root = GeoSceneReferences.GetFromCurrentScene().Geoscape;
                // The nebula is parented under the Geoscape root so that it moves with that
                // transform.
                _nebulaDecorations = GameObject.Instantiate(NebulaDecorationPrefab, root);
                // The position is aligned with the root, so the prefab's own offset is not used
                // for placement.
                _nebulaDecorations.transform.position = root.position;
            }
            else
            {
                // Destroy decorations
                if (_nebulaDecorations != null)
                {
                    // An instance is destroyed only if one was created earlier, so a lower quality
                    // with nothing spawned does nothing.
                    GameObject.Destroy(_nebulaDecorations);
                }
            }
        }

        /// <summary>
        /// If OnSettingsChanged occurs, just consider this as new game level load and activate features.
        /// Whether or not features will be activated is governed by OnGameLoaded.
        /// </summary>
        protected override void OnSettingsChanged(OptionsManager.GraphicsQualityPreset oldSettings, OptionsManager.GraphicsQualityPreset newSettings)
        {
            // Only a change in shader quality can change the outcome, so changes to other graphics
            // settings leave the decorations as they are.
            if (oldSettings.ShaderQuality == newSettings.ShaderQuality)
            {
                return;
            }
            // The load path is reused, so the create and destroy rules live in one place.
            OnGameLoaded(newSettings);
        }
    }
}
