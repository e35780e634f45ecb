/*
 * Picks and applies the lighting for the active scene. When a level starts loading, it reads the
 * def from the scene's LightingSettings component, or falls back to the default def, and
 * instantiates that def's lights under a root transform. It then toggles post-process effects to
 * match the graphics quality preset. The manager remembers the def and root it last applied, so a
 * later SetLighting call can skip redundant work or first unapply the previous setup. In play mode
 * lights always go under one persistent default root, while in the editor the scene's own
 * LightingSettings transform can be used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.UI;
using Base.UI.MessageBox;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;

namespace Base.Lighting
{
    [RequireComponent(typeof(LightingManagerUpdater))]
    public class LightingManager : DefineableBehavior, ILevelStateListener
    {
        /// <summary>
        /// Root under which the current def's lights were applied; it is null until the first
        /// SetLighting with a non-null def, and is reset to null when a null def is set.
        /// </summary>
        protected Transform _currentLightsRoot;
        /// <summary>
        /// Play-mode cache of the default root, filled by GetDefaultLightsRoot(true) and kept
        /// across scene loads.
        /// </summary>
        protected Transform _defaultLightsRoot;
        private CameraManager _cameraManager;

        /// <summary>
        /// Relative path handed to FindOrCreateTransformRelative; CleanSceneDefaultLightsRoot
        /// separately matches root objects named DefaultLights in the active scene.
        /// </summary>
        private const string DefaultLightRootPath = "../DefaultLights";

        public LightingManagerDef LightingManagerDef => this.Def<LightingManagerDef>();
        public LightingSettingsDef DefaultLightingSettings => LightingManagerDef.DefaultLightingSettings;
        public LightingSettingsDef CurrentLightingSettingsDef { get; protected set; }
        /// <summary>
        /// Fetched from this GameObject on first use and cached.
        /// </summary>
        public CameraManager CameraManager => _cameraManager ?? (_cameraManager = GetComponent<CameraManager>());

        public override void Initialize()
        {
            base.Initialize();

            OptionsManager options = GameUtl.GameComponent<OptionsManager>();
            // Both options events only refresh the post-process toggles; the changed-settings
            // handler ignores the old preset.
            options.GraphicsSettingsInitializedEvent += ApplyPostProcessOptions;
            options.OnGraphicsSettingsChangedEvent += (oldPreset, newPreset) => ApplyPostProcessOptions(newPreset);
        }

        public int LevelListenerPriority => -200;

        /// <summary>
        /// Only the transition into Loading matters; the lighting work is queued on the level
        /// through WaitFor rather than run here.
        /// </summary>
        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
        {
            if (newState == Level.State.Loading)
            {
                level.WaitFor(SetLevelLighting(), -1450);
            }
        }

        /// <summary>
        /// Does all its work on the first step and then ends.
        /// </summary>
        private IEnumerator<NextUpdate> SetLevelLighting()
        {
            SetLightingFromScene();
            yield break;
        }

        /// <summary>
        /// Uses the def on the scene's LightingSettings if one is found, otherwise the manager's
        /// default, and always forces a reapply.
        /// </summary>
        public void SetLightingFromScene()
        {
            CleanSceneDefaultLightsRoot();
            LightingSettings lightingSettings = LightingSettings.FindInScene();
            SetLighting(lightingSettings?.LightingSettingsDef ?? DefaultLightingSettings, lightingSettings?.transform, true);
        }

        /// <summary>
        /// Writes the def onto the scene's LightingSettings first, so a later SetLightingFromScene
        /// picks the same def; a null def applies the default lighting but is still stored on the
        /// component.
        /// </summary>
        public void SetLightingSettings(LightingSettingsDef def)
        {
            CleanSceneDefaultLightsRoot();

            LightingSettings lightingSettings = LightingSettings.FindInScene();
            if (lightingSettings != null)
            {
                lightingSettings.BaseDef = def;
            }
            SetLighting(def ?? DefaultLightingSettings, lightingSettings?.transform, true);
        }

        /// <summary>
        /// In play mode the root is created once, cached and marked DontDestroyOnLoad so it
        /// survives scene loads; with create false it returns the cache, which may be null. Outside
        /// play mode it is looked up afresh on each call and only created when asked.
        /// </summary>
        private Transform GetDefaultLightsRoot(bool create)
        {
            if (Application.isPlaying)
            {
                if (_defaultLightsRoot == null && create)
                {
                    _defaultLightsRoot = transform.FindOrCreateTransformRelative(DefaultLightRootPath);
                    GameObject.DontDestroyOnLoad(_defaultLightsRoot);
                }
                return _defaultLightsRoot;
            }

            return transform.FindOrCreateTransformRelative(DefaultLightRootPath, create);
        }

        /// <summary>
        /// Clears the children of every DefaultLights root object in the active scene except the
        /// manager's own cached root, so lights saved into a scene don't stack on top of the ones
        /// this manager spawns. Does nothing outside play mode.
        /// </summary>
        private void CleanSceneDefaultLightsRoot()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            Scene scene = SceneManager.GetActiveScene();
            IEnumerable<Transform> defLightTransform =
                from go in scene.GetRootGameObjects()
                where go.name.Equals("DefaultLights", StringComparison.OrdinalIgnoreCase)
                select go.transform;

            foreach (Transform toRemove in defLightTransform)
            {
                if (toRemove != GetDefaultLightsRoot(false))
                {
                    LightingSettingsDef.CleanLightsRoot(toRemove);
                }
            }

        }

        /// <summary>
        /// Applies a def under a root and records both as current. Example in play mode: after
        /// SetLighting(def), a second unforced SetLighting(def, someRoot) has lightsRoot cleared to
        /// null and finds the current root equal to the default root, so it returns without work;
        /// forceSet true reapplies anyway.
        /// </summary>
        public void SetLighting(LightingSettingsDef lightingSettingsDef, Transform lightsRoot = null, bool forceSet = false)
        {
            // Cleanup engine created lights root
            if (Application.isPlaying)
            {
                // Any root passed by the caller is ignored in play mode, so the persistent default
                // root is used instead.
                lightsRoot = null;
            }

            bool isUsingDefaultRoot = _currentLightsRoot == GetDefaultLightsRoot(false);
            if (!forceSet && lightingSettingsDef == CurrentLightingSettingsDef)
            {
                if (lightsRoot == _currentLightsRoot && _currentLightsRoot != null ||
                    lightsRoot == null && isUsingDefaultRoot)
                {
                    // Same lighting settings are in place, do nothing
                    return;
                }
            }

            // Play mode uses the managed camera; the editor falls back to Camera.main.
            Camera camera = Application.isPlaying ? CameraManager.Camera : Camera.main;
            if (CurrentLightingSettingsDef != null && _currentLightsRoot != null)
            {
                //Cleanup previous scene lighting
                CurrentLightingSettingsDef.UnapplyFrom(camera, _currentLightsRoot);

                // Editor only: switching from the default root to a scene root deletes the default
                // root object rather than leaving it empty.
                if (lightsRoot != null && isUsingDefaultRoot && !Application.isPlaying)
                {
                    DestroyImmediate(_currentLightsRoot.gameObject);
                }
            }

            CurrentLightingSettingsDef = lightingSettingsDef;
            // A null def leaves no root and skips the post-process step.
            if (lightingSettingsDef == null)
            {
                _currentLightsRoot = null;
                return;
            }

            if (lightsRoot == null)
            {
                lightsRoot = GetDefaultLightsRoot(true);
            }
            _currentLightsRoot = lightsRoot;

            lightingSettingsDef.ApplyTo(camera, lightsRoot);

            // Post-process toggles are reapplied after every apply, since the new lights may bring
            // their own PostProcessVolume.
            OptionsManager options = GameUtl.GameComponent<OptionsManager>();
            ApplyPostProcessOptions(options.CurrentGraphicsPreset);
        }

        /// <summary>
        /// Works on the first PostProcessVolume under the current root; without a root or a volume
        /// nothing happens.
        /// </summary>
        private void ApplyPostProcessOptions(OptionsManager.GraphicsQualityPreset qualityPreset)
        {
            if (_currentLightsRoot == null)
            {
                return;
            }

            PostProcessVolume postFx = _currentLightsRoot.GetComponentInChildren<PostProcessVolume>();
            if (postFx)
            {
                // sharedProfile is the asset, and reading profile gives the volume its own copy,
                // so the toggles below leave the asset's authored states intact as the upper
                // bound.
                PostProcessProfile original = postFx.sharedProfile;
                PostProcessProfile current = postFx.profile;

                EnableEffect<AmbientOcclusion>(original, current, qualityPreset.AmbientOcclusion);
                EnableEffect<Bloom>(original, current, qualityPreset.Bloom);
                EnableEffect<DepthOfField>(original, current, qualityPreset.DepthOfField);
                EnableEffect<LensDistortion>(original, current, qualityPreset.LensDistortion);
                EnableEffect<ScreenSpaceReflections>(original, current, qualityPreset.ScreenSpaceReflections);
                EnableEffect<ChromaticAberration>(original, current, qualityPreset.ChromaticAberration);
            }
        }

        /// <summary>
        /// An effect ends up on only when the preset allows it and the authored profile had it on.
        /// Asset Bloom off with preset Bloom on stays off, and asset on with preset off turns off.
        /// If either profile lacks the effect, nothing changes.
        /// </summary>
        private void EnableEffect<TEffect>(PostProcessProfile original, PostProcessProfile current, bool enable)
            where TEffect : PostProcessEffectSettings
        {
            original.TryGetSettings(out TEffect originalEffect);
            current.TryGetSettings(out TEffect currentEffect);

            if (originalEffect != null && currentEffect != null)
            {
                currentEffect.enabled.value = enable && originalEffect.enabled;
            }
        }

        /// <summary>
        /// Console helper that lists every loaded, active light whose shadows are not None, with
        /// its hierarchy path and scene name.
        /// </summary>
        [ConsoleCommand(Command = "dump_lights_with_shadows")]
        public static void DumpLightsWithShadows(IConsole console)
        {
            Light[] lights = UnityEngine.Object.FindObjectsOfType<Light>();
            foreach (Light light in lights)
            {
                if (light.shadows != LightShadows.None)
                {
                    string path = UnityUtil.GetFindPath(null, light.transform);
                    console.WriteLine(String.Format("Shadow casting light {0} found at path {1} in scene {2}",
                        light, path, light.gameObject.scene.name));
                }
            }
        }
    }
}
