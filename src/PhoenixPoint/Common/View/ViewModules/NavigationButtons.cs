/*
 * Flag set of navigation buttons; each member is its own power of two, so values combine, e.g.
 * Load | Save = 3, and 0 is no named button.
 */
namespace PhoenixPoint.Common.View.ViewModules {
   [System.FlagsAttribute()]
   public enum NavigationButtons {
      
      Load = 1,
      
      Save = 2,
      
      EndTurn = 4,
      
      PrevCharacter = 8,
      
      NextCharacter = 16,
      
      RotateCameraClockwise = 32,
      
      RotateCameraCntrClockwise = 64,
      
      ShowOptions = 128,
      
      ShowOptionsNEW = 256,
   }
}
