/*
 * Holds lighting, highlight, blood and UI-zone settings for characters and publishes some of them
 * as global shader properties when the component wakes, in the editor as well because of
 * ExecuteInEditMode. Awake pushes the values, copies the skybox fog option onto the
 * post-processing layer of the main camera, and registers the component as the static Instance.
 * OnDestroy zeroes the rim, highlight and outline globals only if the destroyed component is still
 * that Instance. The values are read only in Awake, so later edits reach the shaders only after
 * the component wakes again.
 */
using PhoenixPoint.Common.Core;
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[ExecuteInEditMode]
public class LightingSettingsCharacters : MonoBehaviour
{
    [Header("Translucent Materials")]
    [Range(0f, 5f)]
    public float GlassIntensity = 1f;
    [Range(0f, 5f)]
    public float CrystalIntensity = 1f;
    
    public Color AlienBloodColor = Color.blue;
    public Color HumanBloodColor = Color.red;
    public Color MetalBloodColor = Color.black;
    [HideInInspector]
    public bool IsInteractive;
    [Header("Character Lighting Settings")]
    public bool ActiveCharacterLights;
    [Range(0f,5f)]
    public float CharacterLightsIntensity = 0.15f;
    [Range(0f, 5f)]
    public float CharacterShaderLightIntensity;
    [Header("Bodypart Targeting Values")]
    [Range(0f, 5f)]
    public float HihglightIntensity;
    [Range(0f, 5f)]
    public float OutlineIntensity;
    public Color FriendlyHighlightColor;
    public Color EnemyHighlightColor;
    public Shader AbilityHighlightShader;
    public Shader BodypartHighlightShader;
    public Shader BodypartDamagedShader;
    public Shader BodypartDamagedHighlightShader;
    public Texture2D BloodAlbedo;
    public Texture2D BloodNormal;
    [Header("Perception Values")]
    [Range(0f, 1f)]
    public float IlluminationDarkValue = 1f;
    [Range(0f, 1f)]
    public float HealthbarsHideValue = 0.3f;
    [Header("UI Zone Lines Colors")]
    [ColorUsage(true, true)]
    public Color UIColorAction;
    [ColorUsage(true, true)]
    public Color UIColorMovement;
    [ColorUsage(true, true)]
    public Color UIColorUnavailable;
    [Range(0f, 2f)]
    public float ZoneBrightness = 1f;
    public Color FogTactical;
    public Color FogAiming;
    public Color MapBorderFogTactical;
    public Color MapBorderFogAiming;
    [Header("Fog Values")]
    public bool ExcludeSkybox = true;
    [Header("Post Processing profiles")]
    public GameObject ChildProfileHigh;
    public GameObject ChildProfileLow;
    public const string Tag = "LightingProfile";
    /// <summary>
    /// The last component to run Awake becomes Instance; destroying an earlier one leaves both the
    /// globals and Instance as they are.
    /// </summary>
    public static LightingSettingsCharacters Instance { get; private set; }
    private void Awake()
    {
        SetShaderVariables();
        // Each null-conditional step gives null when there is no CameraManager or no
        // PostProcessLayer, and in that case the fog option is skipped.
        var cameraComponent = Base.Core.GameUtl.GameComponent<Base.Cameras.CameraManager>()?.Camera;
        var postprocessing = cameraComponent?.GetComponent<PostProcessLayer>();
        if (postprocessing)
            postprocessing.fog.excludeSkybox = ExcludeSkybox;
        
        Instance = this;
    }
    void Update()
    {

    }
    private void SetShaderVariables()
    {
        // Shaders match these property names as exact strings, so each name must stay spelled
        // exactly as it is here.
        Shader.SetGlobalFloat("RimLightGeneral", CharacterShaderLightIntensity);
        Shader.SetGlobalFloat("Highlightintensity", HihglightIntensity);
        Shader.SetGlobalFloat("OutlineIntesity", OutlineIntensity);
        // A Color converts to Vector4 as (r, g, b, a), so HDR values above 1 allowed by ColorUsage
        // are passed through.
        Shader.SetGlobalVector("UIColorAction", UIColorAction);
        Shader.SetGlobalVector("UIColorMovement", UIColorMovement);
        Shader.SetGlobalVector("UIColorUnavailable", UIColorUnavailable);
        Shader.SetGlobalFloat("_ZoneBrightness", ZoneBrightness);
        Shader.SetGlobalVector("MapBorderFogTintColor", MapBorderFogTactical);
        Shader.SetGlobalVector("MapBorderFogTintColorAim", MapBorderFogAiming);
        Shader.SetGlobalTexture("BloodAlbedo", this.BloodAlbedo);
        Shader.SetGlobalTexture("BloodNormal", this.BloodNormal);
        Shader.SetGlobalFloat("GlassIntensity", GlassIntensity);
        Shader.SetGlobalFloat("CrystalIntensity", CrystalIntensity);
    }
    private void OnDestroy()
    {
        if (Instance == this)
        {
            // Only these three globals are reset; all the others keep the values this component
            // set.
            Shader.SetGlobalFloat("RimLightGeneral", 0);
            Shader.SetGlobalFloat("Highlightintensity", 0);
            Shader.SetGlobalFloat("OutlineIntesity", 0);
            Instance = null;
        }
    }
}
