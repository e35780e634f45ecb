/*
 * Outer level of a two-level requirement tree: an array of requirement groups combined by a single
 * operation.
 */
using PhoenixPoint.Geoscape.Entities.Research.Requirement;
using System;

namespace PhoenixPoint.Geoscape.Entities.Research {
   [Serializable()]
   public struct ReseachRequirementDefContainer {
      
      public ReseachRequirementDefOpContainer[] Container;
      
      public ResearchContainerOperation Operation;
   }
}
