/*
 * Bundles an attacker deployment size with the reinforcement share of it and a reinforcement turn
 * count.
 */
namespace PhoenixPoint.Geoscape.Core {
   public struct HavenAttackerDeployment {
      
      public int Deployment;
      
      public float ReinforcementDeploymentPart;
      
      public int ReinforcementTurns;
   }
}
