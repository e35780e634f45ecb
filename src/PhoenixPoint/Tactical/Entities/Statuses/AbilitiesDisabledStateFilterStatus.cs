/*
 * Status whose def lists ability disabled states by name. GetIgnoredDisabledStates turns each name
 * into an AbilityDisabledState for callers that want to know which states to ignore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
  [SerializeType(InheritCustomCreateFrom = typeof (TacStatus))]
  public class AbilitiesDisabledStateFilterStatus : TacStatus
  {
    public AbilitiesDisabledStateFilterStatusDef AbilitiesDisabledStateFilterStatusDef => this.Def<AbilitiesDisabledStateFilterStatusDef>();

    /// <summary>
    /// The projection is lazy, so new AbilityDisabledState objects are built from the def's strings
    /// on every enumeration.
    /// </summary>
    public IEnumerable<AbilityDisabledState> GetIgnoredDisabledStates() => (IEnumerable<AbilityDisabledState>) ((IEnumerable<string>) this.AbilitiesDisabledStateFilterStatusDef.IgnoredDisabledStates).Select<string, AbilityDisabledState>((Func<string, AbilityDisabledState>) (x => new AbilityDisabledState(x)));
  }
}
