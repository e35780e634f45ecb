/*
 * Serializable change to a named variable, using an integer range value and an IsSetOperation
 * flag.
 */
using Base.Utils;
using System;

namespace PhoenixPoint.Geoscape.Events {
   [Serializable()]
   public struct OutcomeVariableChange {
      
      public string VariableName;
      
      public RangeDataInt Value;
      
      public bool IsSetOperation;
   }
}
