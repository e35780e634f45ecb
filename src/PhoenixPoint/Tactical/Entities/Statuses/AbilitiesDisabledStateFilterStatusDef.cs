/*
 * Def for AbilitiesDisabledStateFilterStatus: a list of ability disabled state names, each of
 * which the status turns into an AbilityDisabledState.
 */
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
  [SerializeType(InheritCustomCreateFrom = typeof (TacStatusDef))]
  [CreateAssetMenu(fileName = "AbilitiesDisabledStateFilterStatusDef", menuName = "Defs/Statuses/AbilitiesDisabledStateFilterStatus")]
  public class AbilitiesDisabledStateFilterStatusDef : TacStatusDef
  {
    public string[] IgnoredDisabledStates;
  }
}
