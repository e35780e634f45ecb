/*
 * Serializable outcome naming an event ID, with two placement flags and a distance in earth units.
 */
using PhoenixPoint.Common.Core;
using System;

namespace PhoenixPoint.Geoscape.Events {
   [Serializable()]
   public struct OutcomeEncounterSet {
      
      public string EventID;
      
      public bool NearestSite;
      
      public bool NearPhoenixBase;
      
      public EarthUnits Distance;
   }
}
