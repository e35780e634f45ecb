/*
 * Selection data: a globe position and a geoscape actor.
 */
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View {
   public struct GeoscapeSelectionInfo {
      
      public Vector3 GlobePos;
      
      public GeoActor Actor;
   }
}
