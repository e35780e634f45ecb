// Stand-in of the decal plug-in's Decal component (its enums are in src/DecalEnums.cs): a
// projected decal that keeps its albedo tint; nothing is projected or drawn.
using UnityEngine;

public class Decal : MonoBehaviour
{
    public Color AlbedoColor = Color.white;
}
