/*
 * Supplies a target dummy through a property named ITargetDummy, plus a readiness flag.
 */
namespace PhoenixPoint.Tactical.Entities {
   public interface ITargetDummyProvider {
      
      ITargetDummy ITargetDummy {
         get;
      }
      bool IsDummyReady {
         get;
      }
   }
}
