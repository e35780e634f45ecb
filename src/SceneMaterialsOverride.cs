/*
 * Renders the scene through this camera with one replacement shader. Every frame, in play mode or
 * edit mode, it sets that shader's global color, metallic, gloss and outline values, rotates the
 * light rig, and sets the background color and one light's shadow strength. OnEnable must run
 * first, because it sets the shader and caches the camera and light that Update uses; OnDisable
 * restores normal rendering.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SceneMaterialsOverride : MonoBehaviour
{

    public Shader ReplaceShader;
    public Color ReplaceColor;
    [Range(0,1)]
    public float ReplaceMetallic;
    [Range(0, 1)]
    public float ReplaceGloss;
    [Range(0, 360)]
    public float RotateLights;
    [Range(0, 20)]
    public float OutlineIntensity = 100;
    public bool UseOutline;
    public bool UsePerObjectOutline;
    public Color OutlineColor;
    [Range(0, 0.1f)]
    public float OutlineWidth;
    [Range(0.001f, .05f)]
    public float OutlinePerObjectWith;
    public Color BGColor;
    [Range(0, 1)]
    public float ShadowsStrenght;
    private Transform Lights;
    private Camera cam;
    private GameObject zlight;
    void Update()
    {
        // Expects the light rig to be the first child; only its Y rotation is set, from 0 to 360
        // degrees.
        Lights = this.gameObject.transform.GetChild(0);
        Lights.transform.eulerAngles = new Vector3(0, RotateLights,0);

        Shader.SetGlobalColor("GlobalColor", ReplaceColor);
        Shader.SetGlobalFloat("GlobalMetallic", ReplaceMetallic);
        Shader.SetGlobalFloat("GlobalGlossiness", ReplaceGloss);


        Shader.SetGlobalFloat("Overpaint_OutlineStep", OutlineWidth);
        Shader.SetGlobalFloat("Overpaint_OutlineIntensity", OutlineIntensity);
        Shader.SetGlobalColor("Overpaint_OutlineColor", OutlineColor);

        // Shaders read these switches as floats, with 1 for on and 0 for off.
        if (UseOutline)
            Shader.SetGlobalFloat("Overpaint_UseOutline", 1);
        else
            Shader.SetGlobalFloat("Overpaint_UseOutline",0);

        if (UsePerObjectOutline)
            Shader.SetGlobalFloat("Overpaint_UsePerObjectOutline", 1);
        else
            Shader.SetGlobalFloat("Overpaint_UsePerObjectOutline", 0);


        Shader.SetGlobalFloat("Overpaint_OutlineObjectStep", OutlinePerObjectWith);

        cam.backgroundColor = BGColor;
        zlight.GetComponent<Light>().shadowStrength = ShadowsStrenght;
    }
    void OnEnable()
    {
        // An empty replacement tag renders every object with ReplaceShader; the shader is read
        // only here, so changing it needs a disable and enable.
        GetComponent<Camera>().SetReplacementShader(ReplaceShader, "");
        cam = GetComponent<Camera>();
        zlight = GameObject.Find("/Overpaint_Materials_OverrideCAM/Rotate_shading/_Overpaint_Light_Main");
    }

    void OnDisable()
    {
        GetComponent<Camera>().SetReplacementShader(null, "");
    }
}
