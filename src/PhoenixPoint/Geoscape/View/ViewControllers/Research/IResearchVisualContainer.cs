/*
 * Links a research element to the game object that shows it, and can mark that element as
 * selected.
 */
using PhoenixPoint.Geoscape.Entities.Research;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Research {
   public interface IResearchVisualContainer {
      GameObject Element {
         get;
      }
      ResearchElement Research {
         get;
      }
      
      void SetSelected(bool selected);
   }
}
