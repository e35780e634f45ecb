/*
 * Asset of per-sample budget values for materials, vertices and texels, with a sample volume
 * defaulting to 8.
 */
using UnityEngine;
using Base.Defs;

namespace UnityTools
{
  [CreateAssetMenu( fileName = "new_LevelBudgetDef", menuName = "Defs/Tools/Level Budget Def" )]
  public class LevelBudgetDef : BaseDef
  {
    public float MaterialsPerSample;
    public float VerticesPerSample;
    public float TexelsPerSurfaceArea;
    public float SampleVolume = 8.0f;
  }
}
