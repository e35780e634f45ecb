/*
 * Reports renderers that use the same material in more than one slot. Each is weighted by its
 * number of duplicate pairs and sorted highest first, and the display value is how many renderers
 * qualify.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityTools.LevelDesign;

namespace UnityTools
{
  public class LevelProfilerLogic_Redundant : ILevelProfilerLogic
  {
    public InformationEntry Process( GameObject[] allObjects )
    {
      var outList = new List< InformationEntryData >();

      foreach ( GameObject obj in allObjects )
      {
        var foundRenderer = obj.GetComponent< Renderer >();

        if ( foundRenderer != null )
        {
          bool foundRedundant = false;
          var totalRedundant = 0;

          // Each pair a<b is compared once, so the weight counts pairs, not extra slots. For
          // example, [M, M, M] matches (0,1), (0,2) and (1,2) for a weight of 3, while [M, N, M]
          // gives 1. Two empty slots also compare equal and count as a pair.
          for ( var a = 0; a < foundRenderer.sharedMaterials.Length; ++a )
          {
            for ( var b = a + 1; b < foundRenderer.sharedMaterials.Length; ++b )
            {
              if ( foundRenderer.sharedMaterials[ a ] == foundRenderer.sharedMaterials[ b ] )
              {
                foundRedundant = true;
                totalRedundant++;
              }
            }
          }

          if ( foundRedundant )
          {
            var entry = new InformationEntryData() { Data = foundRenderer, Weight = totalRedundant };
            outList.Add( entry );
          }
        }
      }

      outList.Sort( ( x, y ) => y.Weight.CompareTo( x.Weight ) );

      return new InformationEntry()
      {
        ShortName = "Objs. w/ Redundant Materials",
        DisplayValue = outList.Count,
        Data = outList
      };
    }
  }
}
