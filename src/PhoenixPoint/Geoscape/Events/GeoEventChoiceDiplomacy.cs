/*
 * Serializable diplomacy check data: a target, a comparison operator and an integer value, with
 * both enums nested inside the struct.
 */
using System;

namespace PhoenixPoint.Geoscape.Events {
   [Serializable()]
   public struct GeoEventChoiceDiplomacy {
      
      public DiplomacyTarget Target;
      
      public DiplomacyOperator Operator;
      
      public int Value;
      
      public enum DiplomacyOperator {
         
         Greater,
         
         Less,
      }
      
      public enum DiplomacyTarget {
         
         SiteLeader,
         
         SiteFaction,
      }
   }
}
