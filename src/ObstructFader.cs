using System.Collections.Generic;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using UnityEngine.Rendering;

public class VizGroup
{
    public Transform Transform;
    public Vector3 Normal;
}

public class ObstructFaderPrivates
{
    /// <summary>
    /// A value of -1 means no level has been recorded yet.
    /// </summary>
    public int Level = -1;
    public Transform LevelGroup;
    public LevelGroupFade LevelFadeMode;
    public List<VizGroup> VizGroups = new List<VizGroup>();
    public int AboveAll= -1;

    public Transform Building;
    public ShadowCastingMode InitialShadowMode;
    public int InitialLayer = -1;
    /// <summary>
    /// The original materials are kept so they can be put back after ReplacedMaterials is used.
    /// </summary>
    public Material[] InitialMaterials;
    public Material[] ReplacedMaterials;
    public bool Hostile;
    public bool ReplacesMaterialsAndLayer;
    public StructureElementType ElementType;
    public float Size;
    public List<Renderer> NearbyDecors= new List<Renderer>();
}
