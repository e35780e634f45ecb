/*
 * On Start, replaces one material slot of this object's renderer with a random entry from
 * Materials. It draws from the game's shared random source when a Game object exists.
 */
using UnityEngine;
using Base.Core;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using Debug = UnityEngine.Debug;

public class RandomMaterialPicker : MonoBehaviour
{
    private static System.Random _rng = new System.Random();
    
    [Header("A random material is picked from the list and assigned to this object on Start()")]
    public Material[] Materials;

    [Header("Material index in the materials array of the Mesh Renderer")]
    public int MaterialIndex;

    private bool ValidateArray()
    {
        return true;
    }

    private void Start()
    {
        if (ValidateArray())
        {
            Renderer r = GetComponent<Renderer>();
            if (r)
            {
                GameObject go = GameUtl.Game();
                System.Random rnd;
                if (go != null)
                {
                    rnd = go.GetComponent<SharedData>().Random;
                }
                else
                {
                    // This static fallback generator is shared by every picker instance.
                    rnd = _rng;
                    Debug.Log("RandomMaterialPicker: No 'Game', rng falls back to System.Random '" +
                        gameObject.name + "'.");
                }
                int rngVal = rnd.Next((int)0, Materials.Length);

                int materialsLength = r.sharedMaterials.Length;
                // The slot index wraps around the renderer's slots: MaterialIndex 3 with 2 slots
                // writes to slot 1.
                int index = MaterialIndex % materialsLength;

                // The materials getter returns a copy of the array, so the edited array has to be
                // assigned back for the change to take effect.
                Material[] materials = r.materials;
                materials[index] = Materials[rngVal];
                r.materials = materials;
            }
            else
            {
                Debug.LogWarning("RandomMaterialPicker: There is no renderer assigned to '" + gameObject.name + "'.");
            }
        }
    }
}
