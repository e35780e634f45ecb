/*
 * Serializable row linking a faction definition to a localized name and an icon sprite.
 */
using Base.UI;
using PhoenixPoint.Common.Core;
using System;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal {
   [Serializable()]
   public struct FactionInfoMapping {
      
      public PPFactionDef FactionDef;
      
      public LocalizedTextBind Name;
      
      public Sprite Icon;
   }
}
