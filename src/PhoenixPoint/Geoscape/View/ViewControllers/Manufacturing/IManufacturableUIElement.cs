/*
 * Contract for a manufacturing UI element that takes pointer enter, exit and click events and
 * exposes a settable handler for each, plus its transform, item definition, queue flag and
 * selection state.
 */
using PhoenixPoint.Common.Entities.Items;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Manufacturing {
   public interface IManufacturableUIElement : IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler {
      InteractHandler OnEnter {
         get;
         set;
      }
      InteractHandler OnExit {
         get;
         set;
      }
      InteractHandler OnClick {
         get;
         set;
      }
      RectTransform ElementTransform {
         get;
      }
      ItemDef ItemDef {
         get;
      }
      bool IsInQueue {
         get;
      }
      
      void SetSelected(bool selected);
   }
}
