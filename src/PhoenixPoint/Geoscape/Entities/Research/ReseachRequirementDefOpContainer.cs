/*
 * Inner level of the requirement tree: an array of requirement definitions combined by this
 * group's own operation.
 */
using PhoenixPoint.Geoscape.Entities.Research.Requirement;
using System;

namespace PhoenixPoint.Geoscape.Entities.Research {
   [Serializable()]
   public struct ReseachRequirementDefOpContainer {
      
      public ResearchRequirementDef[] Requirements;
      
      public ResearchContainerOperation Operation;
   }
}
