/*
 * Serializable pair of a stat modification and the message ID for its popup.
 */
using Base.Entities.Statuses;
using System;

namespace PhoenixPoint.Tactical.Entities.Statuses {
   [Serializable()]
   public struct StatsModifierPopup {
      public StatModification StatModification;
      
      public string PopupInfoMessageId;
   }
}
