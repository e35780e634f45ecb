/*
 * Requirement check with two overloads, one for geoscape units and one for tactical actor results.
 */
namespace PhoenixPoint.Geoscape.Entities.Research.Requirement {
   public interface IActorResearchRequirement {
      
      bool IsValidUnit(GeoTacUnit unit);
      
      bool IsValidUnit(PhoenixPoint.Tactical.Entities.TacActorUnitResult unit);
   }
}
