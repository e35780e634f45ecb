/*
 * Haven defense objective kind; None is 0, the default for unset fields.
 */
namespace PhoenixPoint.Geoscape.Entities {
   public enum HavenDefenseObjectiveType {
      
      None,
      
      ProtectCivilians,
      
      ProtectKeyStructure,
   }
}
