/*
 * Classifies destructable renderers into material and thickness classes used by destruction
 * templates. A static table maps each material class to uppercase name tokens. The per-object
 * fields hold that object's material and thickness classes. GetThicknessAndMeshName reads a
 * renderer's mesh name and world-scaled size and sorts its smallest edge into a thickness bucket.
 */
using System.Collections.Generic;
using Base.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
    public class DestructionTemplateMatching : MonoBehaviour
    {
        // Do not reorder stuff here, this is used for array lookups in the template defs (MatchReplaceByMaterial, etc).
        // Anything added here (even when it exists twice on level) must be added at the respective location in def too!!!
        public static readonly Dictionary<MaterialMatch, string[]> MaterialTokens = new Dictionary<MaterialMatch, string[]>()
        {
            {MaterialMatch.Ignored, new []{"__NONE__"}},
            {MaterialMatch.Fallback, new string[0]},
            {MaterialMatch.Concrete, new []{"CONCRETE", "BUNKER"}},
            {MaterialMatch.Catwalk, new []{"CATWALK", "GRATING", "PLATFORM"}},
            {MaterialMatch.Glass, new []{"GLASS", "_POT_", "TURBULENT_BUBBLES"}},
            {MaterialMatch.Metal, new []{"MANTICORE", "METAL", "STEEL", "TRUCK", "VEHICLE", "HANGAR", "CONSOLE", "ELECTRIC", "GENERATOR", "VENT", "AIRCONDITION", "STREET", "BRONZE"}},
            {MaterialMatch.MetalContainer, new []{"TRASHBIN", "CRATE", "BOX", "BARREL", "PIPE", "TANK", "CANNISTER", "CANISTER", "CONTAINER", "!CARTON", "!CARDBOARD"}},
            {MaterialMatch.Organic, new []{"ALN_", "ALIEN", "ORGANIC", "DEAD", "MUTATION", "GARBAGE"}},
            {MaterialMatch.Rock, new []{"ROCK"}},
            {MaterialMatch.Tree, new []{"TREE", "BARK", "TRUNK", "!STREET"}},
            {MaterialMatch.Wood, new []{"SLM_INTERIOR", "WOOD", "CARDBOARD", "CARTON", "PLASTIC"}},
            {MaterialMatch.Gravel, new []{"GRASS", "DIRT"}},
            {MaterialMatch.Laminated, new string[0]},
        };

        /// <summary>
        /// Defaults are Fallback material with thickness ignored.
        /// </summary>
        public MaterialMatch Material = MaterialMatch.Fallback;
        public ThicknessMatch Thickness = ThicknessMatch.Ignored;

        /// <summary>
        /// With no MeshFilter or no shared mesh, the name stays "__NO_MESH__" and the size stays
        /// zero. Both edges are then 0, so the result is Thin.
        /// </summary>
        public static ThicknessMatch GetThicknessAndMeshName(Renderer r, out string meshName, out Vector3 sz, out float minEdge, out float maxEdge, bool isHulk)
        {
            meshName = "__NO_MESH__";
            MeshFilter filter = r.gameObject.GetComponent<MeshFilter>();
            sz = Vector3.zero;
            if (filter)
            {
                if (filter.sharedMesh)
                {
                    meshName = filter.sharedMesh.name;
                    // Multiplies mesh bounds by the lossy scale per local axis, so rotation is not
                    // taken into account.
                    sz = Vector3.Scale(r.transform.lossyScale, filter.sharedMesh.bounds.size);
                }
                else
                {
                    UnityEngine.Debug.LogError($"{r} has mesh filter but no mesh.", r);
                }
            }
            minEdge = Mathf.Min(sz.x, Mathf.Min(sz.y, sz.z));
            maxEdge = Mathf.Max(sz.x, Mathf.Max(sz.y, sz.z));



            ThicknessMatch thickness;

            // Hulks use only two buckets, split at 0.4.
            if (isHulk) //special handling for huge buldings (like large objects for example)
            {
                thickness = minEdge < 0.4f ? ThicknessMatch.Thin : ThicknessMatch.Thick;
                return thickness;
            }


            // Examples: size (0.3,2,2) is Thin, (0.8,0.8,0.8) is Medium, (0.5,3,2) is Thick
            // because the long edge exceeds 1.06, and (2.5,3,4) is Awesome.
            if (minEdge < 0.4f)
            {
                thickness = ThicknessMatch.Thin;
            }
            else if (minEdge <= 1.06f)
            {
                if (maxEdge <= 1.06f)
                {
                    thickness = ThicknessMatch.Medium;
                }
                else
                {
                    thickness = ThicknessMatch.Thick;
                }
            }
            else if (minEdge <= 2.06f)
            {
                thickness = ThicknessMatch.Thick;
            }
            else
            {
                thickness = ThicknessMatch.Awesome;
            }
            return thickness;
        }

    }
}
