/*
 * Callback that receives the manufacturable UI element that was interacted with.
 */
namespace PhoenixPoint.Geoscape.View.ViewControllers.Manufacturing {
   public delegate void InteractHandler(IManufacturableUIElement slot);
}
