/*
 * Decal system enumerations for collisions, culling, depth, fading, gloss, lighting, masking,
 * printing, projection, rendering and transparency, plus a serializable overlap struct.
 */
using System;

public enum CollisionCondition
{
    Enter = 0,
    Delay = 1,
    Constant = 2,
    Exit = 3
}

public enum CullMethod
{
    None = 0,
    Remove = 1
}

public enum CustomDepthTextureMode
{
    None = 0,
    Normal = 1
}

public enum DecalType
{
    Full = 0,
    Roughness = 1,
    Normal = 2
}

public enum FadeMethod
{
    None = 0,
    Alpha = 1,
    Scale = 2,
    /// <summary>
    /// Both (3) equals Alpha (1) | Scale (2).
    /// </summary>
    Both = 3
}

public enum GlossType
{
    Metallic = 0,
    Specular = 1
}

public enum LightingModel
{
    Unlit = 0,
    PBR = 1
}

public enum MaskMethod
{
    /// <summary>
    /// Value 0, so an unset MaskMethod is DrawOnEverythingExcept.
    /// </summary>
    DrawOnEverythingExcept = 0,
    OnlyDrawOn = 1
}

public enum MaskType
{
    Standard = 0,
    Compound = 1
}

public enum PrintParent
{
    Default = 0,
    Surface = 1
}

public enum PrintSelection
{
    All = 0,
    Random = 1,
    Layer = 2,
    Tag = 3
}

/// <summary>
/// Pairs an integer pool id with a float intersection strength.
/// </summary>
[Serializable]
public struct PrinterOverlap
{
    public int poolId;
    public float intersectionStrength;
}

public enum ProjectionType
{
    Decal = 0,
    Eraser = 1,
    OmniDecal = 2
}

public enum RenderingMethod
{
    /// <summary>
    /// The forward methods take values 0 to 2, and Deferred is 3.
    /// </summary>
    ForwardLow = 0,
    ForwardHigh = 1,
    ForwardForced = 2,
    Deferred = 3
}

public enum RotationSource
{
    Velocity = 0,
    Random = 1
}

public enum SystemPath
{
    Forward = 0,
    Deferred = 1
}

public enum TransparencyType
{
    Cutout = 0,
    Blend = 1
}
