/*
 * Settings for the range-zone generator: the distance band for candidate positions, an
 * orthogonal-only option, and whether move availability and paths are checked.
 */
using Base.AI.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.TargetGenerators
{
  [CreateAssetMenu(fileName = "SelfRangeZone_AITargetGeneratorDef", menuName = "Defs/AI/Target Generators/SelfRangeZone_AITargetGeneratorDef")]
  public class AISelfRangeZoneTargetGeneratorDef : AITargetGeneratorDef
  {
    public float MinRange;
    public float MaxRange;
    public bool OrthogonalPositions;
    public bool CheckMoveAbilityEnabled = true;
  }
}
