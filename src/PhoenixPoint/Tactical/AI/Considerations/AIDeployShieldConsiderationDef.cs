/*
 * Def for the deploy-shield consideration: the enemy mask, the full protection cone in degrees,
 * and whether to force a score of 1 when no enemy is covered.
 */
using Base.AI.Defs;
using Base.Defs;
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [CreateAssetMenu(fileName = "DeployShield_AIConsiderationDef", menuName = "Defs/AI/Considerations/DeployShield_AIConsiderationDef")]
  [DefTarget(typeof (AIDeployShieldConsideration))]
  public class AIDeployShieldConsiderationDef : AIConsiderationDef
  {
    public bool DeployAlways;
    [Base.Utils.PropertyAttributes.EnumMask]
    public ActorType EnemyMask = ActorType.Combatant;
    public float ShieldProtectionFOV = 85f;
  }
}
