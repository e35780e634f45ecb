/*
 * Line segment between two world positions, Start and End.
 */
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels {
   public struct PathSegment {
      
      public Vector3 Start;
      
      public Vector3 End;
   }
}
