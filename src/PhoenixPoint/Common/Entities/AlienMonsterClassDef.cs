/*
 * Asset data for an alien monster unit class: deployment flags, a selection weight, and a cost
 * derived from its template body parts.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Equipments;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
  [SerializeType(InheritCustomCreateFrom = typeof (BaseDef))]
  [CreateAssetMenu(fileName = "AlienMonsterClassDef", menuName = "Defs/Entities/AlienMonsterClass")]
  public class AlienMonsterClassDef : TacUnitClassDef
  {
    public bool CanBeInitialDeployment;
    public bool CanBeReinforcement;
    public bool CanFailToSpawn;
    public float ChanceWeight = 1f;
    public bool Unique;

    /// <summary>
    /// Sums DeploymentCost over every template body part, so parts costing 3 and 5 give 8, and no
    /// parts give 0.
    /// </summary>
    public int GetDeploymentCost() => GetTemplateBodyparts().Sum(p => p.DeploymentCost);
  }
}
