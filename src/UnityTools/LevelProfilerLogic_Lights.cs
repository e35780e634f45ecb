/*
 * Collects each Light found on the given objects, weighted by its range, with the light count as
 * the display value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityTools.LevelDesign;

namespace UnityTools
{
  public class LevelProfilerLogic_Lights : ILevelProfilerLogic
  {
    public InformationEntry Process( GameObject[] allObjects )
    {
      var outList = new List< InformationEntryData >();

      foreach ( GameObject obj in allObjects )
      {
        var foundLight = obj.GetComponent< Light >();

        if ( foundLight != null )
        {
          // Range is read for every light, whatever its type.
          var entry = new InformationEntryData() { Data = foundLight, Weight = foundLight.range };
          outList.Add( entry );
        }
      }

      // Descending: a light with range 30 sorts ahead of one with range 10.
      outList.Sort( ( x, y ) => y.Weight.CompareTo( x.Weight ) );

      return new InformationEntry()
      {
        Data = outList,
        DisplayValue = outList.Count,
        ShortName = "Lights"
      };
    }
  }
}
