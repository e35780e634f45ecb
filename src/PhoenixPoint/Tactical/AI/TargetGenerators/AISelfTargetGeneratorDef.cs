/*
 * A def with no fields that binds the self target generator and exposes it in the editor's target
 * generator menu.
 */
using Base.AI.Defs;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.TargetGenerators
{
  [DefTarget(typeof (AISelfTargetGenerator))]
  [CreateAssetMenu(fileName = "Self_AITargetGeneratorDef", menuName = "Defs/AI/Target Generators/Self_AITargetGeneratorDef")]
  public class AISelfTargetGeneratorDef : AITargetGeneratorDef
  {
  }
}
