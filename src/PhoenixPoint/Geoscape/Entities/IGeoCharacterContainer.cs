/*
 * Contract for a holder of geoscape characters: name and image, space capacity and occupancy,
 * enumeration, adding and removing, and events that report each change with container and
 * character.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities {
   public interface IGeoCharacterContainer {
      string Name {
         get;
      }
      Sprite Image {
         get;
      }
      int MaxCharacterSpace {
         get;
      }
      /// <summary>
      /// Occupied space is a separate member from GetCharacterCount, so occupancy need not equal
      /// the number of characters.
      /// </summary>
      int CurrentOccupiedSpace {
         get;
      }
      
      int GetCharacterCount();
      
      IEnumerable<GeoCharacter> GetAllCharacters();
      
      void AddCharacter(GeoCharacter character);
      
      void RemoveCharacter(GeoCharacter character);
      
      bool CanTransferBetweenContainer(IGeoCharacterContainer container);
      
      event CharacterContainerChangedHandler OnCharacterAdded;
      
      event CharacterContainerChangedHandler OnCharacterRemoved;
   }
}
