/*
 * Counts how many renderer material slots in the given objects use each distinct material. It
 * sorts the counts most-used first and reports the number of distinct materials as the display
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityTools.LevelDesign;

namespace UnityTools
{
  public class LevelProfilerLogic_AllMaterials : ILevelProfilerLogic
  {
    public InformationEntry Process( GameObject[] allObjects )
    {
      var outList = new List< InformationEntryData >();

      foreach ( GameObject obj in allObjects )
      {
        var foundRenderer = obj.GetComponent< Renderer >();

        if ( foundRenderer != null )
        {
          foreach ( Material material in foundRenderer.sharedMaterials )
          {
            // The same material in two slots of one renderer counts twice, so Weight is slot uses,
            // not objects. Empty slots compare equal to each other and form a single entry.
            InformationEntryData found = outList.FirstOrDefault( a => a?.Data == material );

            if ( found == null )
            {
              var entry = new InformationEntryData() { Data = material, Weight = 1.0f };
              outList.Add( entry );
            }
            else
            {
              found.Weight += 1.0f;
            }
          }
          
        }
      }

      // The comparison is reversed (y against x), which sorts in descending order.
      outList.Sort( ( x, y ) => y.Weight.CompareTo( x.Weight ) );

      return new InformationEntry()
      {
        ShortName = "All Materials In Scene",
        DisplayValue = outList.Count,
        Data = outList
      };
    }
  }
}
