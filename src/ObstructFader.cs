/*
 * Decides how a level renderer is cut, faded or swapped when it blocks the view, and owns the
 * extra see-through camera that draws faded copies. Init captures the renderer's shadow mode,
 * layer and materials into ObstructFaderPrivates and flags the element by layer, components and
 * name. Show, Hide and HideWithSolidShader then set the sign of _speed and enable the component.
 * While enabled, Update applies the state in UpdateVisible and then, in UpdateSobelFader, either
 * keeps solid replacement materials on the SeeThroughPass layer or submits a faded mesh copy to
 * the see-through camera. The component turns itself off once a state needs no per-frame work.
 */
using System.Collections.Generic;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using UnityEngine.Rendering;
using System.Linq;
using System;
using Base.Utils.GameConsole;
using Base.AI.Defs;
using Base.Defs;
using UnityStandardAssets.ImageEffects;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.Entities.GameTags;

/// <summary>
/// Pairs a group transform with a horizontal facing direction taken from the group's name suffix in
/// RegisterVizGroup; Normal stays zero when no suffix matches.
/// </summary>
public class VizGroup
{
    public Transform Transform;
    public Vector3 Normal;
}

/// <summary>
/// Per-fader state; Init replaces the whole object, which resets every field at once.
/// </summary>
public class ObstructFaderPrivates
{
    public int Level = -1;
    public Transform LevelGroup;
    public LevelGroupFade LevelFadeMode;
    public List<VizGroup> VizGroups = new List<VizGroup>();
    /// <summary>
    /// Tri-state cache for ShouldDrawAboveAll: -1 means not yet computed, 0 false, 1 true.
    /// </summary>
    public int AboveAll= -1;

    public Transform Building;
    public ShadowCastingMode InitialShadowMode;
    /// <summary>
    /// Stays -1 until Init copies the object's layer, which is how IsInitialized tells a captured
    /// fader apart.
    /// </summary>
    public int InitialLayer = -1;
    public Material[] InitialMaterials;
    /// <summary>
    /// One solid material per slot of InitialMaterials, assigned while hidden with replacement on.
    /// </summary>
    public Material[] ReplacedMaterials;
    public bool Hostile;
    /// <summary>
    /// When true, hiding swaps materials and moves the object to SeeThroughPass instead of going
    /// shadows-only with a faded copy.
    /// </summary>
    public bool ReplacesMaterialsAndLayer;
    public StructureElementType ElementType;
    /// <summary>
    /// Largest world-space extent, from GetRendererWorldSize.
    /// </summary>
    public float Size;
    /// <summary>
    /// Kept free of duplicates by RegisterNearbyDecor.
    /// </summary>
    public List<Renderer> NearbyDecors= new List<Renderer>();
}

public class ObstructFader : MonoBehaviour
{
    /// <summary>
    /// Console tunables for the edge-detection effect; UpdateSobelShaderParams copies them to the
    /// camera, so a change shows only after that call.
    /// </summary>
    [ConsoleVariable(Alias = "sobel_edge_exp")]
    public static float SobelEdgeExp = 0.3f;

    [ConsoleVariable(Alias = "sobel_sample_dist")]
    public static float SobelSampleDist = 0.8f;

    [ConsoleVariable(Alias = "sobel_edges_only")]
    public static float SobelEdgesOnly = 0.3f;
    /// <summary>
    /// Shared by all faders. The AboveAll faded variant is used where ShouldDrawAboveAll holds, and
    /// the two solid materials fill the replacement slots.
    /// </summary>
    public static Material FadedMaterial;
    public static Material FadedMaterialAboveAll;
    public static Material SolidMaterialAboveAllFriendly;
    public static Material SolidMaterialAboveAllHostile;

    /// <summary>
    /// Forces the cut-off path in ShouldRemoveInsteadOfFade.
    /// </summary>
    public bool ForceHiddenInsteadOfFaded;
    public bool Fake;
    public bool IgnoreOnActiveFloor = true;
    /// <summary>
    /// Optional per-material alpha masks, used only when their count equals the renderer's material
    /// count; a null entry is drawn as white.
    /// </summary>
    public Texture2D[] AlphaTexture;

    /// <summary>
    /// Built lazily with one block per alpha texture, then reused every frame.
    /// </summary>
    private MaterialPropertyBlock[] _materialBlock;
    /// <summary>
    /// Kept in 0..1 by UpdateVisible; starts at 1 because every element begins visible.
    /// </summary>
    private float _visible = 1f;
    /// <summary>
    /// Its sign is the visibility state: negative means hidden, while zero (before any Show or
    /// Hide) and positive mean shown.
    /// </summary>
    private float _speed;
    private bool _skipFadedShader;
    /// <summary>
    /// Zero makes SpeedFromDuration return its instant rate, so every transition completes within
    /// one UpdateVisible call.
    /// </summary>
    private const float FadeDuration = 0f;

    /// <summary>
    /// Matches when Token appears in the upper-cased object name and NoToken, if set, does not.
    /// </summary>
    public class StructTypeToken
    {
        public string Token;
        public string NoToken;
        public StructureElementType Type;
    }

    /// <summary>
    /// Every entry is tested, so one name can collect several flags. GEN_WALL_03 matches both WALL
    /// and GEN_WALL and gets NamedWall and GenWall, while PARK_GRASS is kept out of Vegetation by
    /// the GRASS entry's NoToken.
    /// </summary>
    public static readonly StructTypeToken[] Tokens = new StructTypeToken[]
    {
        new StructTypeToken { Token = "DRAINPIPE", Type = StructureElementType.DrainPipe },
        new StructTypeToken { Token = "LADDER", Type = StructureElementType.Ladder },
        new StructTypeToken { Token = "_HICOV_", Type = StructureElementType.HiCover },
        new StructTypeToken { Token = "_LOCOV_", Type = StructureElementType.LowCover },
        new StructTypeToken { Token = "_LOWCOV_", Type = StructureElementType.LowCover },
        new StructTypeToken { Token = "_HC_", Type = StructureElementType.HiCover },
        new StructTypeToken { Token = "_LC_", Type = StructureElementType.LowCover },
        new StructTypeToken { Token = "_COV_", Type = StructureElementType.Cover },
        new StructTypeToken { Token = "COVER", Type = StructureElementType.Cover },
        new StructTypeToken { Token = "_PROP_", Type = StructureElementType.Prop },
        new StructTypeToken { Token = "_USE_", Type = StructureElementType.Interactive },
        new StructTypeToken { Token = "CLAD", Type = StructureElementType.Cladding },
        new StructTypeToken { Token = "_CRN_", Type = StructureElementType.Cladding },
        new StructTypeToken { Token = "_TRIM_", Type = StructureElementType.Cladding },
        new StructTypeToken { Token = "PILLAR", Type = StructureElementType.Cladding },
        new StructTypeToken { Token = "PILLER", Type = StructureElementType.Cladding },
        new StructTypeToken { Token = "PANEL", Type = StructureElementType.Cladding },
        new StructTypeToken { Token = "DECAL", Type = StructureElementType.Decal },
        new StructTypeToken { Token = "WALL", Type = StructureElementType.NamedWall },
        new StructTypeToken { Token = "GEN_WALL", Type = StructureElementType.GenWall },
        new StructTypeToken { Token = "GEN_FLOOR", Type = StructureElementType.GenFloor },
        new StructTypeToken { Token = "GEN_ROOF", Type = StructureElementType.GenFloor },
        new StructTypeToken { Token = "_TREE_", Type = StructureElementType.Vegetation },
        new StructTypeToken { Token = "VEGETATION", Type = StructureElementType.Vegetation },
        new StructTypeToken { Token = "GRASS", NoToken = "PARK", Type = StructureElementType.Vegetation },
        new StructTypeToken { Token = "WEED", Type = StructureElementType.Vegetation },
        new StructTypeToken { Token = "BRANCH", Type = StructureElementType.Vegetation },
        new StructTypeToken { Token = "FLR", Type = StructureElementType.Ground },
        new StructTypeToken { Token = "FLOOR", Type = StructureElementType.Ground },
        new StructTypeToken { Token = "ASPHALT", Type = StructureElementType.Ground },
        new StructTypeToken { Token = "TERRAIN", Type = StructureElementType.Ground },
        new StructTypeToken { Token = "ALN_", Type = StructureElementType.Alien },
    };

    public Renderer MyRenderer { get; private set; }

    /// <summary>
    /// A zero duration maps to a very large rate, so one frame's step, e.g. 99999 × 0.016 ≈ 1600,
    /// carries _visible past either bound at once.
    /// </summary>
    private static float SpeedFromDuration(float duration)
    {
        if (duration == 0f)
        {
            // instantaneously
            return 99999f;
        }

        return 1f/duration;
    }

    /// <summary>
    /// Uses a linear Contains check, so each call costs time in proportion to the list length.
    /// </summary>
    public void RegisterNearbyDecor(Renderer decor)
    {
        if (!Privates.NearbyDecors.Contains(decor))
        {
            Privates.NearbyDecors.Add(decor);
        }
    }

    /// <summary>
    /// A positive speed marks the fader as shown, and calling UpdateVisible right away applies the
    /// visible state this frame instead of waiting for Update.
    /// </summary>
    public void Show(bool skipFadedShader = false)
    {
        _speed = SpeedFromDuration(FadeDuration);
        _skipFadedShader = skipFadedShader;
        enabled = true;
        UpdateVisible();
    }

    public bool IsSkipFaded() { return _skipFadedShader; }

    public bool IsInAVizGroup()
    {
        return Privates.VizGroups.Count > 0;
    }

    /// <summary>
    /// A group already registered by transform is ignored. Suffixes are tested in order on the
    /// upper-cased name, so -X wins over X, X-Z over -Z, and -Z over Z. For example, FACADE-X+Z
    /// gives (-1,0,1) normalised, about (-0.707, 0, 0.707), and a name with no known suffix gets a
    /// zero normal.
    /// </summary>
    public void RegisterVizGroup(Transform group)
    {
        foreach (VizGroup g in Privates.VizGroups)
        {
            if (g.Transform == group)
            {
                return;
            }
        }

        string name = group.name.ToUpper();
        Vector3 normal = Vector3.zero;
        if (name.EndsWith("-X"))
        {
            normal = new Vector3(-1, 0, 0);
        }
        else if (name.EndsWith("X"))
        {
            normal = new Vector3(1, 0, 0);
        }
        else if (name.EndsWith("-XZ") || name.EndsWith("-X+Z"))
        {
            normal = new Vector3(-1, 0, 1).normalized;
        }
        else if (name.EndsWith("XZ") || name.EndsWith("X+Z"))
        {
            normal = new Vector3(1, 0, 1).normalized;
        }
        else if (name.EndsWith("X-Z"))
        {
            normal = new Vector3(1, 0, -1).normalized;
        }
        else if (name.EndsWith("-Z"))
        {
            normal = new Vector3(0, 0, -1);
        }
        else if (name.EndsWith("Z"))
        {
            normal = new Vector3(0, 0, 1);
        }

        VizGroup viz = new VizGroup() { Transform = group, Normal = normal};
        Privates.VizGroups.Add(viz);
    }

    /// <summary>
    /// Shared tail of both hide paths; callers make sure _speed is already negative.
    /// </summary>
    private void HideInternal(bool skipFadedShader)
    {
        _skipFadedShader = skipFadedShader;
        enabled = true;
        UpdateVisible();
    }

    /// <summary>
    /// Pretend to the fader that it's now initialized with solid material
    /// </summary>
    public void HideWithSolidShader(bool hostile, bool useFactions)
    {
        // Returning early leaves an already hidden fader in whatever mode it has, with or without
        // replacement.
        if (IsHidden())
        {
            return;
        }
        // Replacements are rebuilt only when the hostility flag changes; Privates.Hostile starts
        // false, matching the friendly set Init builds.
        if (Privates.Hostile != hostile)
        {
            UpdateReplacementMaterials(hostile, useFactions);
            Privates.Hostile = hostile;
        }
        // Set before HideInternal so UpdateVisible takes the replacement branch and swaps
        // materials and layer.
        Privates.ReplacesMaterialsAndLayer = true;
        _speed = -SpeedFromDuration(FadeDuration);
        HideInternal(skipFadedShader: false);
    }

    public void Hide(bool skipFadedShader = false)
    {
        // Clears material replacement so the hidden state falls back to shadows-only or a disabled
        // renderer. The original materials and layer are put back first, as nothing else restores
        // them once replacement is off.
        if (Privates.ReplacesMaterialsAndLayer)
        {
            MyRenderer.sharedMaterials = Privates.InitialMaterials;
            gameObject.layer = Privates.InitialLayer;
        }
        Privates.ReplacesMaterialsAndLayer = false;
        // When already hidden, only a change of skipFadedShader is reapplied, because it can
        // switch between the cut-off and shadows-only branches.
        if (IsHidden())
        {
            if (_skipFadedShader != skipFadedShader)
            {
                HideInternal(skipFadedShader);
            }
        }
        else
        {
            _speed = -SpeedFromDuration(FadeDuration);
            HideInternal(skipFadedShader);
        }
    }

    public bool IsHidden()
    {
        return _speed < 0;
    }

    /// <summary>
    /// Init copies the object's layer, which is never negative, so any value of 0 or more means
    /// Init has run.
    /// </summary>
    public bool IsInitialized()
    {
        return Privates.InitialLayer >= 0;
    }
    
    /// <summary>
    /// Builds one replacement per original material slot. With factions on, hostile picks the
    /// hostile material; otherwise the friendly one is used. An empty material list only logs a
    /// warning and yields a zero-length array.
    /// </summary>
    public void UpdateReplacementMaterials(bool hostile, bool useFactions)
    {
        if (Privates.InitialMaterials.Length == 0)
        {
            Debug.LogWarning("ObstructFader: no materials on " + MyRenderer, MyRenderer);
        }
        Privates.ReplacedMaterials = new Material[Privates.InitialMaterials.Length];
        for (int i = 0; i < Privates.ReplacedMaterials.Length; i++)
        {
            if (useFactions)
            {
                Privates.ReplacedMaterials[i] = hostile ? SolidMaterialAboveAllHostile : SolidMaterialAboveAllFriendly;
            }
            else
            {
                Privates.ReplacedMaterials[i] = SolidMaterialAboveAllFriendly;
            }
        }
    }

    /// <summary>
    /// Prefers the mesh's local bounds scaled by lossyScale, which follow the mesh rather than the
    /// world-aligned box. For mesh bounds (2,1,0.5) and scale (1,3,1) the size is (2,3,0.5) and the
    /// result 3. Without a mesh it falls back to Renderer.bounds.
    /// </summary>
    public static float GetRendererWorldSize(Renderer r)
    {
        MeshFilter filter = r.GetComponent<MeshFilter>();
        Vector3 size;
        if (filter)
        {
            if (filter.sharedMesh)
            {
                size = Vector3.Scale(r.transform.lossyScale, filter.sharedMesh.bounds.size);
            }
            else
            {
                size = r.bounds.size;
                Debug.LogError(r + " has mesh filter but no mesh.", r);
            }
        }
        else
        {
            size = r.bounds.size;
        }

        return Mathf.Max(size.x, Mathf.Max(size.y, size.z));
    }

    /// <summary>
    /// Must run before Show or Hide. It replaces Privates, so viz groups or decor registered
    /// earlier are dropped, and it leaves the component disabled until a state change.
    /// </summary>
    public void Init()
    {
        enabled = false;
        Privates = new ObstructFaderPrivates();
        MyRenderer = GetComponent<Renderer>();
        Privates.ElementType = GetElementType();
        // Decor loses its shadows before the mode is captured, so InitialShadowMode is Off and
        // hiding it disables the renderer instead of leaving shadows.
        if ((Privates.ElementType & StructureElementType.Decor) != 0)
        {
            if (MyRenderer.shadowCastingMode != ShadowCastingMode.Off)
            {
                MyRenderer.shadowCastingMode = ShadowCastingMode.Off;
            }
        }
        Privates.InitialShadowMode = MyRenderer.shadowCastingMode;
        Privates.InitialLayer = gameObject.layer;
        Privates.InitialMaterials = MyRenderer.sharedMaterials;
        Privates.Size = GetRendererWorldSize(MyRenderer);
        UpdateReplacementMaterials(hostile: false, useFactions: false);
    }

    private void Awake()
    {
        // all are initially visible
        enabled = false;
    }

    /// <summary>
    /// Parents the see-through camera to the main camera so it follows later moves, and copies pose
    /// and projection so faded copies line up with the main image; it does nothing without a main
    /// camera.
    /// </summary>
    public static void SyncSobelCamToMainCam(Camera seeThroughCam)
    {
        Camera mainCam = Camera.main;
        if (mainCam)
        {
            seeThroughCam.transform.parent = mainCam.transform;
            seeThroughCam.transform.position = mainCam.transform.position;
            seeThroughCam.transform.rotation = mainCam.transform.rotation;
            seeThroughCam.fieldOfView = mainCam.fieldOfView;
            seeThroughCam.nearClipPlane = mainCam.nearClipPlane;
            seeThroughCam.farClipPlane = mainCam.farClipPlane;
        }
    }

    /// <summary>
    /// Computed once per Init, since Init's new Privates resets AboveAll to -1.
    /// </summary>
    private bool ShouldDrawAboveAllCached()
    {
        if (Privates.AboveAll == -1)
        {
            Privates.AboveAll = ShouldDrawAboveAll() ? 1 : 0;
        }
        return Privates.AboveAll == 1;
    }

    /// <summary>
    /// Turns the layer index into its mask bit, e.g. layer 9 gives 512, and tests that bit against
    /// the mask.
    /// </summary>
    public static bool HasFloorBits(GameObject go)
    {
        return (((1 << go.layer) & (int)UnityLayers.FloorAllMask) != 0);
    }

    public static bool HasObjectsBits(GameObject go)
    {
        return (((1 << go.layer) & (int)UnityLayers.Objects) != 0);
    }
    public static bool HasWallBits(GameObject go)
    {
        return (((1 << go.layer) & (int)UnityLayers.WallsAllMask) != 0);
    }

    private StructureElementType GetElementType()
    {
        return GetElementType(this);
    }

    public static StructureElementType GetElementType(Component component)
    {
        return GetElementType(component.gameObject);
    }

    /// <summary>
    /// Combines flags from a ClimbLadder nav link, the Decoration tag, the layer, a zone objective
    /// or sliding door on the object or its parent, and the name tokens.
    /// </summary>
    public static StructureElementType GetElementType(GameObject element)
    {
        StructureElementType type = StructureElementType.Unknown;
        var nav = element.GetComponent<Base.Levels.Nav.NavLinkComponent>();
        if (nav && nav.AreaName == "ClimbLadder")
        {
            type |= StructureElementType.Ladder;
        }
        if (element.CompareTag("Decoration"))
        {
            type |= StructureElementType.Decor;
        }
        // Both tests fail when the layer bit is in both masks or in neither; only then is the
        // objects layer checked, giving IgnoreNav.
        if (HasWallBits(element) && !HasFloorBits(element))
        {
            type |= StructureElementType.WallLayers;
        }
        else if (HasFloorBits(element) && !HasWallBits(element))
        {
            type |= StructureElementType.FloorLayers;
        }
        else if (HasObjectsBits(element))
        {
            type |= StructureElementType.IgnoreNav;
        }
        // For a root object the ?. yields null, which Unity's bool conversion treats as false.
        if (element.GetComponent<PhoenixPoint.Tactical.Levels.Objectives.TacticalZoneObjective>() ||
            element.transform.parent?.GetComponent<PhoenixPoint.Tactical.Levels.Objectives.TacticalZoneObjective>()
            )
        {
            type |= StructureElementType.AnyZoneObjective;
        }
        if (element.GetComponent<PhoenixPoint.Tactical.Levels.SlidingDoor>() ||
            element.transform.parent?.GetComponent<PhoenixPoint.Tactical.Levels.SlidingDoor>())
        {
            type |= StructureElementType.Interactive;
        }

        type |= RecognizeElementTypeByName(element);

        return type;
    }

    public static StructureElementType RecognizeElementTypeByName(GameObject element)
    {
        StructureElementType type = StructureElementType.Unknown;
        string upper = element.name.ToUpperInvariant();
        foreach (StructTypeToken token in Tokens)
        {
            // Skips the entry when its NoToken is set and present; otherwise any occurrence of
            // Token adds its flag.
            if (!((!String.IsNullOrEmpty(token.NoToken)) && upper.Contains(token.NoToken)))
            {
                if (upper.Contains(token.Token))
                {
                    type |= token.Type;
                }
            }
        }
        return type;
    }

    /// <summary>
    /// The listed structural types always draw above all. Otherwise the footprint must be bulky:
    /// bounds x=2, z=1 give small 1 and ratio 0.5, so true; x=4, z=1 give ratio 0.25, so false;
    /// anything 0.7 or less on its shorter side is false.
    /// </summary>
    private bool ShouldDrawAboveAll()
    {
        if ((Privates.ElementType & (
            StructureElementType.DrainPipe | StructureElementType.Ladder |
            StructureElementType.HiCover | StructureElementType.LowCover |
            StructureElementType.Cover | StructureElementType.Prop |
            StructureElementType.TwoRoundWall |
            StructureElementType.FloorLayers)) != 0)
        {
            return true;
        }

        Vector3 size = MyRenderer.bounds.size;
        float small;
        float big;
        if (size.x > size.z)
        {
            small = size.z;
            big = size.x;
        }
        else
        {
            small = size.x;
            big = size.z;
        }
        float ratio = small/big;
        return small > 0.7f && ratio > 0.45;
    }

    /// <summary>
    /// Submits each sub-mesh of every MeshFilter for the given camera only, without shadows or
    /// light probes. Graphics.DrawMesh lasts one frame, so callers repeat this every Update. The
    /// blocks are indexed by sub-mesh, and layer -1 means the renderer's own layer.
    /// </summary>
    public static void DrawMeshes(Camera camera, Renderer rend, Material material, MaterialPropertyBlock[] mpb, int layer = -1)
    {
        MeshFilter[] filters = rend.GetComponents<MeshFilter>();
        if (filters.Length != 0)
        {
            if (layer == -1)
            {
                layer = rend.gameObject.layer;
            }
            foreach (MeshFilter filter in filters)
            {
                Mesh mesh = filter.sharedMesh;
                if (mesh)
                {
                    for (int subMeshIndex = 0; subMeshIndex < mesh.subMeshCount; subMeshIndex++)
                    {
                        Graphics.DrawMesh(mesh, rend.localToWorldMatrix, material, layer, camera, subMeshIndex,
                            (mpb != null) ? mpb[subMeshIndex] : null, false, false, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Note if you're making a custom camera of smth: must draw this camera after the main camera finished rendering.
    /// https://docs.unity3d.com/ScriptReference/Camera-depth.html
    /// https://docs.unity3d.com/ScriptReference/Camera.Render.html
    /// </summary>
    public static bool GetSobelCamera(out Camera cam)
    {
        // Counts tagged cameras seen by the scan below; those after the first are stripped.
        int index = 0;

        // A static cache shared by all faders.
        if (_sobelCamera)
        {
            cam = _sobelCamera;
            return true;
        }

        // FindWithTag only finds active objects; a hit is cached for later calls.
        GameObject camObj = GameObject.FindWithTag("SeeThroughCamera");
        if (camObj)
        {
            cam = _sobelCamera = camObj.GetComponent<Camera>();
            return true;
        }

        // In the scan, the last tagged camera in the array is kept and the others lose their
        // camera and EdgeDetection components. This path returns false with cam null, so only the
        // cache, the tag lookup or a newly built camera return true.
        cam = null;
        Camera[] allCameras = FindObjectsOfType<Camera>();
        for (int i = allCameras.Length - 1; i >= 0; i--)
        {
            Camera candidate = allCameras[i];
            if (candidate.CompareTag("SeeThroughCamera"))
            {
                if (!candidate.gameObject.activeInHierarchy && Camera.main)
                {
                    candidate.transform.parent = Camera.main.transform;
                }
                if (index > 0)
                {
                    Debug.LogWarning("Found a redundant SeeThroughCamera. Destroying...");
                    Destroy(candidate.gameObject.GetComponent<EdgeDetection>());
                    Destroy(candidate);
                }
                index++;
            }
        }
        // With no tagged camera at all, one is built, provided a main camera exists.
        if (index == 0)
        {
            Camera mainCamera = Camera.main;
            if (!mainCamera)
            {
                return false;
            }
            GameObject sobelCameraObj = new GameObject();
            sobelCameraObj.tag = "SeeThroughCamera";
            sobelCameraObj.name = "__ProcSeeThroughCam";
            Camera sobelCamera = sobelCameraObj.AddComponent<Camera>();
            cam = sobelCamera;
            // One depth above the main camera makes it render afterwards. Clearing nothing keeps
            // the main image underneath. SeeThroughPass moves from the main camera's mask to this
            // camera's only mask, so faded copies and swapped objects appear only here.
            sobelCamera.depth = mainCamera.depth + 1;
            LayerMask maskSeeThrough = LayerMask.GetMask("SeeThroughPass");
            mainCamera.cullingMask &= ~maskSeeThrough;
            sobelCamera.cullingMask = maskSeeThrough;
            sobelCamera.clearFlags = CameraClearFlags.Nothing;
            sobelCamera.renderingPath = RenderingPath.UsePlayerSettings;
            sobelCamera.useOcclusionCulling = false;
            sobelCamera.allowHDR = false;
            sobelCamera.allowMSAA = false;
            SyncSobelCamToMainCam(sobelCamera);
            

            // The edge-detection effect outlines what this camera draws, using the console
            // tunables applied next.
            EdgeDetection see = sobelCameraObj.AddComponent<EdgeDetection>();
            see.edgeDetectShader = Shader.Find("Hidden/BuildingTransparencyImageEffect");
            see.mode = EdgeDetection.EdgeDetectMode.SobelDepthThin;
            UpdateSobelShaderParams(sobelCamera);

            _sobelCamera = sobelCamera;
            return true;
        }

        return false;
    }

    /// <summary>
    /// A null camera is ignored.
    /// </summary>
    public static void UpdateSobelShaderParams(Camera cam)
    {
        if (cam)
        {
            EdgeDetection see = cam.GetComponent<EdgeDetection>();
            see.edgeExp = SobelEdgeExp;
            see.sampleDist = SobelSampleDist;
            see.edgesOnly = SobelEdgesOnly;
        }
    }

    private static Camera _sobelCamera;

    /// <summary>
    /// Per-frame work while hidden; cut-off elements, disabled renderers and visible elements need
    /// none. With replacement, materials and layer are reapplied every frame. Otherwise the
    /// renderer stays shadows-only and a faded copy of its meshes is submitted to the see-through
    /// camera.
    /// </summary>
    private void UpdateSobelFader()
    {
        if (ShouldRemoveInsteadOfFade())
        {
            return;
        }
        if (!MyRenderer.enabled)
        {
            return;
        }
        if (!IsHidden())
        {
            return;
        }

        if (Privates.ReplacesMaterialsAndLayer)
        {
            MyRenderer.sharedMaterials = Privates.ReplacedMaterials;
            gameObject.layer = LayerMask.NameToLayer("SeeThroughPass");
        }
        else if (Privates.InitialShadowMode != ShadowCastingMode.Off)
        {
            MyRenderer.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
        }

        Camera seeThroughPassCam;
        if (!Privates.ReplacesMaterialsAndLayer && GetSobelCamera(out seeThroughPassCam) && seeThroughPassCam.enabled)
        {
            // A layer index rather than a mask, which is what DrawMeshes takes as its draw layer.
            int maskSeeThrough = LayerMask.NameToLayer("SeeThroughPass");

            Material mat = ShouldDrawAboveAllCached() ? FadedMaterialAboveAll : FadedMaterial;
            if (AlphaTexture != null && AlphaTexture.Length > 0)
            {
                // Alpha masks apply only when counts match, so each block lines up with a material
                // slot; on a mismatch a warning is logged and the copy is drawn without blocks.
                if (AlphaTexture.Length == MyRenderer.sharedMaterials.Length)
                {
                    if (_materialBlock == null)
                    {
                        _materialBlock = new MaterialPropertyBlock[AlphaTexture.Length];
                        for (int i = 0; i < AlphaTexture.Length; i++)
                        {
                            _materialBlock[i] = new MaterialPropertyBlock();
                            Texture2D tex = AlphaTexture[i];
                            if (!tex)
                            {
                                tex = Texture2D.whiteTexture;
                            }
                            _materialBlock[i].SetTexture("_MainTex", tex);
                        }
                    }

                    DrawMeshes(seeThroughPassCam, MyRenderer, mat, _materialBlock, maskSeeThrough);
                }
                else
                {
                    Debug.LogWarning("ObstructFader: Alpha textures count is different than shared materials count on "
                        + MyRenderer, MyRenderer);
                    DrawMeshes(seeThroughPassCam, MyRenderer, mat, null, maskSeeThrough);
                }
            }
            else
            {
                DrawMeshes(seeThroughPassCam, MyRenderer, mat, null, maskSeeThrough);
            }
        }
    }

    /// <summary>
    /// Cut-off elements skip the faded pass and are simply hidden: forced by the flag, requested
    /// via skipFadedShader, tagged Decoration, or drawn by a particle renderer.
    /// </summary>
    private bool ShouldRemoveInsteadOfFade()
    {
        return ForceHiddenInsteadOfFaded || _skipFadedShader || CompareTag("Decoration") ||
            MyRenderer is ParticleSystemRenderer;
    }

    /// <summary>
    /// Advances _visible by the signed speed. With the instant rate one frame overshoots a bound,
    /// e.g. 0 − 99999 × 0.016, and the state is then clamped and applied.
    /// </summary>
    private void UpdateVisible()
    {
        _visible += _speed*Time.deltaTime;
        if (_visible > 1f || _visible < 0f)
        {
            _visible = Mathf.Clamp(_visible, 0f, 1f);
            if (!MyRenderer)
            {
                // some renderers are destroyed by a script
                Debug.LogWarning("ObstructFader: Fader with destroyed renderer on " + gameObject, gameObject);
                Destroy(this);
                return;
            }
            bool hidden = IsHidden();
            bool cutOff = ShouldRemoveInsteadOfFade();
            // In cut-off mode a shadow-casting renderer keeps only its shadow while hidden; one
            // without shadows is disabled.
            if (cutOff)
            {
                if (Privates.InitialShadowMode != ShadowCastingMode.Off)
                {
                    MyRenderer.shadowCastingMode = hidden ? ShadowCastingMode.ShadowsOnly : Privates.InitialShadowMode;
                }
                else
                {
                    MyRenderer.enabled = !hidden;
                }
            }
            else if (Privates.ReplacesMaterialsAndLayer)
            {
                // Under replacement, materials and layer follow the state, and shadows return to
                // the captured mode.
                MyRenderer.shadowCastingMode = Privates.InitialShadowMode;
                MyRenderer.sharedMaterials = hidden ? Privates.ReplacedMaterials : Privates.InitialMaterials;
                gameObject.layer = hidden ? LayerMask.NameToLayer("SeeThroughPass") : Privates.InitialLayer;
            }
            else
            {
                // In faded mode the renderer stays on in shadows-only mode, and UpdateSobelFader
                // draws the visible copy.
                MyRenderer.enabled = true;
                MyRenderer.shadowCastingMode = hidden ? ShadowCastingMode.ShadowsOnly : Privates.InitialShadowMode;
            }
            // A hidden, non-cut element stays enabled so Update keeps submitting its faded copy
            // each frame; visible or cut-off elements need no more updates.
            if (cutOff || _visible >= 1f)
            {
                enabled = false;
            }
        }
        else
        {
            // Reached when a step leaves _visible within 0..1, as a zero deltaTime does.
            Debug.LogWarning("ObstructFader: Visibility interpolation not supported yet?", this);
        }
    }

    private void Update()
    {
        // The state is applied first, so the faded pass below sees the current mode.
        UpdateVisible();
        UpdateSobelFader();
    }

    /// <summary>
    /// Replaced wholesale by Init.
    /// </summary>
    public ObstructFaderPrivates Privates = new ObstructFaderPrivates();
}
