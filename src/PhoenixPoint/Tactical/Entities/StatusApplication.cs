/*
 * A status definition with untyped source and target objects and a float value.
 */
using Base.Entities.Statuses;

namespace PhoenixPoint.Tactical.Entities {
   public struct StatusApplication {
      
      public StatusDef StatusDef;
      
      public object StatusSource;
      
      public object StatusTarget;
      
      public float Value;
   }
}
