/*
 * Phoenixpedia categories numbered by tens, from Guide = 10 to Lore = 80; no member has value 0.
 */
namespace PhoenixPoint.Geoscape.Levels {
   public enum PhoenixpediaCategoryType {
      
      Guide = 10,
      
      Research = 20,
      
      Aliens = 30,
      
      Weapons = 40,
      
      Armor = 50,
      
      Equipment = 60,
      
      Vehicles = 70,
      
      Lore = 80,
   }
}
