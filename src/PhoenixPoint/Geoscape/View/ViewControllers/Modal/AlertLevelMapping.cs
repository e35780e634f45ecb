/*
 * Serializable row linking a haven alert level to a localized name and a UI colour definition.
 */
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using System;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal {
   [Serializable()]
   public struct AlertLevelMapping {
      
      public GeoHaven.HavenAlertLevel AlertLevel;
      
      public LocalizedTextBind Name;
      
      public UIColorDef ColorDef;
   }
}
