/*
 * Health bar contract: a write-only damage prediction, a main colour, a notification state, and
 * adding a notification whose icon, text and value are optional.
 */
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities {
   public interface IHealthbar {
      
      DamagePrediction DamagePrediction {
         set;
      }
      Color MainColor {
         get;
      }
      
      bool ShowingNotifications {
         get;
      }
      
      void AddNotificationMessage(string messageId, Sprite icon = null, string text = null, int? val = default(int?));
   }
}
