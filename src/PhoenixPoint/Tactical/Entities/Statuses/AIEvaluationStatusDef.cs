/*
 * Def for AIEvaluationStatus; ExecuteActionsOnApply makes the status start its AI action loop
 * right away when applied, not only at turn start.
 */
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
  [SerializeType(InheritCustomCreateFrom = typeof (TacStatusDef))]
  [CreateAssetMenu(fileName = "AIEvaluationStatusDef", menuName = "Defs/Statuses/AIEvaluationStatus")]
  public class AIEvaluationStatusDef : TacStatusDef
  {
    public bool ExecuteActionsOnApply;
  }
}
