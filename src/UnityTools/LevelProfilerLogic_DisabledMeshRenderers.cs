/*
 * Lists the MeshRenderer of each given object whose enabled flag is off, with the count as the
 * display value. All weights are zero, so the list keeps input order and is not sorted.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityTools.LevelDesign;

namespace UnityTools
{
  public class LevelProfilerLogic_DisabledMeshRenderers: ILevelProfilerLogic
  {
    public InformationEntry Process( GameObject[] allObjects )
    {
      var outList = new List< InformationEntryData >();

      foreach ( GameObject obj in allObjects )
      {
        // Only MeshRenderer is fetched, so disabled skinned or other renderer types are never
        // reported.
        var foundRenderer = obj.GetComponent< MeshRenderer >();

        if ( foundRenderer != null && !foundRenderer.enabled )
        {
          var entry = new InformationEntryData() { Data = foundRenderer, Weight = 0.0f };
          outList.Add( entry );
        }
      }

      return new InformationEntry()
      {
        Data = outList,
        DisplayValue = outList.Count,
        ShortName = "Disabled Renderers"
      };
    }
  }
}
