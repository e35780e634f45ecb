/*
 * Serializable row naming a lighting condition between a start time and an end time.
 */
using Base.UI;
using Base.Utils;
using System;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal {
   [Serializable()]
   public struct LightingConditionsMapping {
      
      public UnityDateTime TimeStart;
      
      public UnityDateTime TimeEnd;
      
      public LocalizedTextBind Name;
   }
}
