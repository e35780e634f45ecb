/*
 * Serializable row linking a difficulty threat level to a localized name and a UI colour
 * definition.
 */
using Base.UI;
using PhoenixPoint.Common.Core;
using System;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal {
   [Serializable()]
   public struct ThreatLevelMapping {
      
      public DifficultyThreatLevel ThreatLevel;
      
      public LocalizedTextBind Name;
      
      public UIColorDef ColorDef;
   }
}
