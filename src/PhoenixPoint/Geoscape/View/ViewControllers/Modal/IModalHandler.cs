/*
 * Handles a modal being shown, which receives the modal, and being hidden, which receives nothing.
 */
using PhoenixPoint.Common.View.ViewControllers;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal {
   public interface IModalHandler {
      
      void ModalShowHandler(UIModal modal);
      
      void ModalHideHandler();
   }
}
