/*
 * Supplies the Phoenixpedia entry ID string for an object.
 */
namespace PhoenixPoint.Geoscape.Levels {
   public interface IPhoenixpediaEntrySource {
      string PhoenixpediaEntryID {
         get;
      }
   }
}
