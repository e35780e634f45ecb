/*
 * A def asset with no fields, offered in the editor's target generator menu under the SelfPosition
 * name.
 */
using Base.AI.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.TargetGenerators
{
  [CreateAssetMenu(fileName = "SelfPosition_AITargetGeneratorDef", menuName = "Defs/AI/Target Generators/SelfPosition_AITargetGeneratorDef")]
  public class AISelfPositionTargetGeneratorDef : AITargetGeneratorDef
  {
  }
}
