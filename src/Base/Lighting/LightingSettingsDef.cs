/*
 * Lighting asset that puts its lights into a scene. Applying clears a root transform, spawns the
 * lights prefab under it, pushes the scene lighting data to the engine and switches child
 * profiles. Unapplying only clears the root. ValidateObject reports assets whose prefab or profile
 * links are missing.
 */
using Base.Defs;
using UnityEngine;
using UnityEngine.Rendering;

namespace Base.Lighting
{
    [CreateAssetMenu(fileName = "LightingSettingsDef", menuName = "Defs/Lighting/LightingSettings")]
    public class LightingSettingsDef : BaseDef
    {
        public LightingSettingsData LightingSettingsData;

        /// <summary>
        /// Removes every child of the root, passing true to DestroyChildren outside play mode.
        /// </summary>
        public static void CleanLightsRoot(Transform lightsRoot)
        {
            lightsRoot.DestroyChildren(!Application.isPlaying);
        }

        public void ApplyTo(Camera camera, Transform lightsRoot)
        {
            GameObject lightsGO = null;
            // The root is only cleared when there is a prefab to replace its contents; with no
            // prefab, existing children are kept.
            if (LightingSettingsData.LightsPrefab != null)
            {
                CleanLightsRoot(lightsRoot);
                lightsGO = GameObject.Instantiate(LightingSettingsData.LightsPrefab, lightsRoot);
            }

            if (LightingSettingsData.SceneLighting != null)
            {
                // Applied even when no prefab was spawned, and after the spawn, so the root
                // already holds the new lights.
                LightingSettingsData.SceneLighting.LightingData.SetToEngine(lightsRoot);
            }

            if (lightsGO != null)
            {
                // When present, the spawned prefab's LightingSettingsCharacters component holds
                // the high and low child profiles that are switched on and off below.
                LightingSettingsCharacters lightProfiles = lightsGO.GetComponent<LightingSettingsCharacters>();
                if (lightProfiles != null)
                {
                    
                    var gqp = QualitySettings.GetQualityLevel();
                    gqp = 0;
                    if (lightProfiles.ChildProfileHigh != null)
                    {
                        lightProfiles.ChildProfileHigh.SetActive(gqp == 0);
                    }
                    if (lightProfiles.ChildProfileLow != null)
                    {
                        lightProfiles.ChildProfileLow.SetActive(gqp != 0);
                    }
                }
            }          
        }

        public void UnapplyFrom(Camera camera, Transform lightsRoot)
        {
            CleanLightsRoot(lightsRoot);
        }

        /// <summary>
        /// Checks stop at the first missing link: no prefab, then no LightingSettingsCharacters on
        /// it, then an unset child profile. Each logs an error against this asset.
        /// </summary>
        public override void ValidateObject()
        {
            base.ValidateObject();
            if (!LightingSettingsData.LightsPrefab)
            {
                Debug.LogError(name + " has a missing LightsPrefab!", this);
                return;
            }

            LightingSettingsCharacters rss = LightingSettingsData.LightsPrefab.GetComponent<LightingSettingsCharacters>();
            if (!rss)
            {
                Debug.LogError(name + " has a LightsPrefab without settings!", this);
                return;
            }

            if (!rss.ChildProfileHigh || !rss.ChildProfileLow)
            {
                Debug.LogError(name + " has a LightsPrefab with unlinked child profiles!", this);
            }
        }
    }
}
