/*
 * Callback signature carrying the container that changed and the character involved.
 */
namespace PhoenixPoint.Geoscape.Entities {
   public delegate void CharacterContainerChangedHandler(IGeoCharacterContainer container, GeoCharacter character);
}
